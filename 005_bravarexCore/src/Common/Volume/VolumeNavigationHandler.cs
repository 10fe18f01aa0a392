/*
 * Handles the "volume" route segment by building a volume view model shown as a modal. The modal's
 * size depends on how the selected room is grouped. Any other path goes to the base handler.
 */
using bravarex.Core.Presentation;
using bravarex.Core.Navigation;
using MvvmCross.ViewModels;
using bravarex.Core.SelectedRoom.Store;
using MvvmCross;
using Redux;

namespace bravarex.Core.Common.Volume
{
	internal class VolumeNavigationHandler : NavigationHandlerBase
	{
		public const string kVolume = "volume";

		public VolumeNavigationHandler() : base("Volume", "Volume")
		{
		}

		public override IMvxViewModel? GetViewModelForRouteNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, PresentationBundleBuilder bundleBuilder)
		{
			string path = segmentDescription.Path;
			if (path == kVolume)
			{
				bundleBuilder.SetIsRootSegment();
			}
	
			// A room that is a stream or a group master gets an inline fullscreen modal. Every
			// other grouping state gets a half-height modal.
			RoomGroupingState groupingState = Mvx.IoCProvider!.Resolve<IStore<AppState>>().GetState().SelectedRoom.RoomGroupingState;
			bool presentFullscreen = groupingState.IsStream || groupingState.IsGroupMaster;

			VolumeViewModelParams viewModelParams = new VolumeViewModelParams(HandlerKey, fullRouteSegment, presentFullscreen);
			// The modal style is set before the path check, so the bundle passed to the base
			// handler also carries it.
			bundleBuilder.SetModal("Volume", presentFullscreen ? "InlineFullscreen" : "HalfHeight", "");

            if (path == kVolume)
			{
				VolumeViewModel viewModel = new VolumeViewModel();
				viewModel.Prepare(viewModelParams);
				return viewModel;
			}
			
			return base.GetViewModelForRouteNavigation(fullRouteSegment, segmentDescription, bundleBuilder);
		}
	}
}
