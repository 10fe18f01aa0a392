/*
 * Carries the handler key and route segment to the volume view model, plus whether it is shown
 * fullscreen.
 */
using bravarex.Core.SelectedRoom.Store;
using MvvmCross.ViewModels;
using bravarex.Core.Common.ViewModels;

namespace bravarex.Core.Common.Volume
{

	public class VolumeViewModelParams : BravarexViewModelParams, IVolumeViewModelParams
	{
		public VolumeViewModelParams(string sourceHandler, string routeSegment, bool isPresentedFullscreen) : base (sourceHandler, routeSegment)
		{
			IsPresentedFullscreen = isPresentedFullscreen;
		}

		public bool IsPresentedFullscreen { get; }
	}
}
