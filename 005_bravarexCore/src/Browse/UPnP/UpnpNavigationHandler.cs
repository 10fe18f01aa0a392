/*
 * Turns navigation requests for one media endpoint into prepared view models. A route whose path
 * equals the base segment opens the root browse view. Metadata navigation first goes to the action
 * handler; otherwise albums and playlists open a track list and other items open a grid list.
 * Routes and navigation these branches don't take, including info and action navigation, fall
 * through to the base handler.
 */
using bravarex.Core.Browse.UPnP.ViewModels;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Navigation;
using bravarex.Core.Presentation;
using bravarex.Core.Support.Extensions;
using bravarex.Core.ValueConverters.MediaMetadata;
using MvvmCross.ViewModels;

namespace bravarex.Core.Browse.UPnP
{
    internal class UpnpNavigationHandler : MediaEndpointNavigationHandler
    {
        /// <summary>
        /// Uses "Browse" as the handler key when none is given.
        /// </summary>
        public UpnpNavigationHandler(string mediaEndpointId)
            : this(mediaEndpointId, "Browse")
        {
        }

        public UpnpNavigationHandler(string mediaEndpointId, string handlerKey)
            : base(mediaEndpointId, handlerKey)
        {
        }

        public override IMvxViewModel? GetViewModelForRouteNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, PresentationBundleBuilder bundleBuilder)
        {
            // This is an exact path match, so every other segment goes to the base handler at the
            // end.
            if (segmentDescription.Path == BaseSegment)
            {
                // Records the handler key as the media endpoint on the bundle before the view
                // model is returned.
                bundleBuilder.SetMediaEndpoint(HandlerKey);

                // The root has no title and no datum: the title is an empty string and the datum
                // is null. The base segment goes in the slot where the metadata branch passes
                // navigationInfo.MediaEndpointId.
                var p = new BrowseAdaptiveGridListViewModelParams(HandlerKey, fullRouteSegment, BaseSegment, string.Empty, datum: null);
                var vm = new UPnPRootViewModel();
                vm.Prepare(p);

                return vm;
            }

            return base.GetViewModelForRouteNavigation(fullRouteSegment, segmentDescription, bundleBuilder);
        }

        public override IMvxViewModel? GetViewModelForMetadataNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, NavigateMetadataInformation navigationInfo, PresentationBundleBuilder bundleBuilder)
        {
            // The action handler gets first chance; when it returns true its view model is
            // returned unchanged.
            if (actionNavHandler.TryHandleMetadataNavigation(fullRouteSegment, segmentDescription, navigationInfo, bundleBuilder, out var handledVm))
            {
                return handledVm;
            }

            var datum = navigationInfo.Datum;

            if (!IsInfoOrAction(navigationInfo))
            {
                bundleBuilder.SetMediaEndpoint(HandlerKey);

                // Albums and playlists get a track list with a subtitle and no description.
                // Anything else, such as a container of further items, gets a grid list.
                if (datum.IsAlbum() || datum.IsPlaylist())
                {
                    var p = new TrackListViewModelParams(HandlerKey, fullRouteSegment, navigationInfo.MediaEndpointId, datum, hasSubTitle: true, hasDescription: false);
                    var vm = new TrackListViewModel();

                    vm.Prepare(p);
                    return vm;
                }
                else
                {
                    // The grid header title is derived from the datum itself.
                    var title = MediaMetadataTitleValueConverter.Convert(datum, tagManager);

                    var p = new BrowseAdaptiveGridListViewModelParams(HandlerKey, fullRouteSegment, navigationInfo.MediaEndpointId, title, datum);
                    var vm = new AdaptiveGridListViewModel();
                    vm.Prepare(p);

                    return vm;
                }
            }

            return base.GetViewModelForMetadataNavigation(fullRouteSegment, segmentDescription, navigationInfo, bundleBuilder);
        }
    }
}
