/*
 * Turns navigation requests for the NowPlaying handler into view models. Route and metadata
 * requests are both offered first to a nested actions handler, and the handler's own rules apply
 * only if that handler declines. A route whose path is "root" marks the bundle as a root segment
 * and returns a prepared NowPlayingViewModel. Other route paths get the modal setting and then
 * fall back to the base class. Unclaimed metadata requests go straight to the base.
 */
using bravarex.Core.Navigation;
using bravarex.Core.Presentation;

using MvvmCross.ViewModels;

namespace bravarex.Core.NowPlaying;

internal class NowPlayingNavigationHandler : NavigationHandlerBase
{
    public const string kRoot = "root";

    private readonly NowPlayingActionsHandler actionsNavigationHandler;

    public NowPlayingNavigationHandler() : base("NowPlaying", "NowPlaying")
    {
        actionsNavigationHandler = new NowPlayingActionsHandler();
    }

    public override IMvxViewModel? GetViewModelForRouteNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, PresentationBundleBuilder bundleBuilder)
    {
        // When the actions handler claims the segment, its view model is returned and none of the
        // bundle settings below are applied.
        if (actionsNavigationHandler.TryHandleRouteNavigation(
            fullRouteSegment, segmentDescription, bundleBuilder, out var viewModel))
        {            
            return viewModel;
        }

        var path = segmentDescription.Path;
        var query = segmentDescription.Query;

        if (path == kRoot)
        {
            bundleBuilder.SetIsRootSegment();
        }

        // Every path reaching here is set modal, including paths later passed to the base, so the
        // base sees an already-configured bundle.
        bundleBuilder.SetModal("NowPlaying", "Inline", "NowPlaying");
        var parameters = new Common.ViewModels.DefaultViewModelParams(HandlerKey, fullRouteSegment);

        if (path == kRoot)
        {
            var viewModel1 = new ViewModels.NowPlayingViewModel();
            // The view model is prepared with the handler key and full segment before being
            // returned.
            viewModel1.Prepare(parameters);
            return viewModel1;
        }

        return base.GetViewModelForRouteNavigation(fullRouteSegment, segmentDescription, bundleBuilder);
    }


    public override IMvxViewModel? GetViewModelForMetadataNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, NavigateMetadataInformation navigationInfo, PresentationBundleBuilder bundleBuilder)
    {
        if (actionsNavigationHandler.TryHandleMetadataNavigation(
            fullRouteSegment, segmentDescription, navigationInfo, bundleBuilder, out var viewModel))
        {
            return viewModel;
        }

        return base.GetViewModelForMetadataNavigation(fullRouteSegment, segmentDescription, navigationInfo, bundleBuilder);
    }

    private class NowPlayingActionsHandler : Common.ViewModels.Actions.ActionNavigationHandler
    {
        public NowPlayingActionsHandler() : base("NowPlaying", "NowPlaying")
        {
        }

        protected override Common.ViewModels.Actions.IActionsViewModelParams ConfigureActionsViewModelParams(string segment, NavigateMetadataInformation navigationInfo)
        {
            // Builds preset action parameters from the navigation metadata's snapshot source and
            // preset source, plus the inherited modal source.
            return new Common.ViewModels.Actions.PresetActionsViewModelParams(ModalSource, segment, navigationInfo.SnapshotSourceId, navigationInfo.PresetSource);
        }
    }
}
