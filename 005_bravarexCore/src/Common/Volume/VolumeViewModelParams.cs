using bravarex.Core.SelectedRoom.Store;
using MvvmCross.ViewModels;
using bravarex.Core.Common.ViewModels;

namespace bravarex.Core.Common.Volume
{
	/// <summary>
	/// Params for the volume screen, carrying whether it was opened full screen.
	/// </summary>
	public interface IVolumeViewModelParams : IBravarexViewModelParams
	{
		bool IsPresentedFullscreen { get; }
	}

	public class VolumeViewModelParams : BravarexViewModelParams, IVolumeViewModelParams
	{
		public VolumeViewModelParams(string sourceHandler, string routeSegment, bool isPresentedFullscreen) : base (sourceHandler, routeSegment)
		{
			IsPresentedFullscreen = isPresentedFullscreen;
		}

		/// <summary>
		/// Set once by the navigation handler and read-only afterwards.
		/// </summary>
		public bool IsPresentedFullscreen { get; }
	}
}
