/*
 * Routes navigation for cloud playlists to view models. A route whose path is exactly the
 * cloud-playlists segment opens the cloud playlist root screen. Metadata navigation first goes to
 * the action handler. If that does not take it, a playlist datum opens a track list. Any other
 * datum raises an assertion and falls through to the base handler.
 */
using System.Linq;
using MvvmCross.ViewModels;
using bravarex.Core.Browse.CloudPlaylist.ViewModels;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Navigation;
using bravarex.Core.Presentation;
using bravarex.Core.Support.Extensions;
using CyreTro.Os.App;

namespace bravarex.Core.Browse.CloudPlaylist
{
    internal class CloudPlaylistNavigationHandler : MediaEndpointNavigationHandler
    {
        /// <summary>
        /// The same constant is both the route path that is matched and the media endpoint id
        /// written into the bundle.
        /// </summary>
        const string kBaseSegment = global::bravarex.Core.Browse.CloudPlaylist.MediaEndpointCloudPlaylist.kCloudPlaylistsId;

        /// <summary>
        /// With no key given, the handler registers under "Browse".
        /// </summary>
        public CloudPlaylistNavigationHandler() : this("Browse")
        { }

        public CloudPlaylistNavigationHandler(string handlerKey) : base(kBaseSegment, handlerKey)
        { }

        public override IMvxViewModel GetViewModelForRouteNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, PresentationBundleBuilder bundleBuilder)
        {
            // Only an exact path match is handled here; deeper or different paths go to the base
            // handler.
            if (segmentDescription.Path == kBaseSegment)
            {
                bundleBuilder.SetMediaEndpoint(kBaseSegment);

                // The root screen is keyed to the playlist id taken from the tag manager, not to
                // anything in the route.
                CloudPlaylistRootViewModelParams viewModelParams = new CloudPlaylistRootViewModelParams(HandlerKey, fullRouteSegment, tagManager.Playlist.Playlist.Id);
                CloudPlaylistRootViewModel viewModel = new CloudPlaylistRootViewModel();
                viewModel.Prepare(viewModelParams);
                return viewModel;
            }

            return base.GetViewModelForRouteNavigation(fullRouteSegment, segmentDescription, bundleBuilder);
        }

        public override IMvxViewModel GetViewModelForMetadataNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, NavigateMetadataInformation navigationInfo, PresentationBundleBuilder bundleBuilder)
        {
            // An action navigation takes precedence; when the action handler accepts the request,
            // its wrapper view model is returned and no endpoint is set on the bundle.
            if (actionNavHandler.TryHandleMetadataNavigation(fullRouteSegment, segmentDescription, navigationInfo, bundleBuilder, out IMvxViewModel actionWrapperViewModel) == true)
            {
                return actionWrapperViewModel;
            }
            else
            {
                // The endpoint is set before the datum is checked, so a non-playlist datum still
                // reaches the base handler with the bundle already bound to this endpoint.
                bundleBuilder.SetMediaEndpoint(navigationInfo.MediaEndpointId);
                
                if (navigationInfo.Datum.IsPlaylist())
                {
                    titleValueConverter.Convert(navigationInfo.Datum, typeof(string), null, null);

                    TrackListViewModelParams viewModelParams = new TrackListViewModelParams(HandlerKey, fullRouteSegment, navigationInfo.MediaEndpointId, navigationInfo.Datum, false, false);
                    TrackListViewModel viewModel = new TrackListViewModel();
                    viewModel.Prepare(viewModelParams);
                    return viewModel;
                }
                else
                {
                    // The two branches only build different assertion messages; both then continue
                    // to the base handler below.
                    if (navigationInfo.Datum == null)
                    {
                        Do.Assert("MediaDatum was null");
                    }
                    else
                    {
                        Do.Assert(false, $"The MediaDatum is not a playlist. Type was {navigationInfo.Datum.Type.FirstOrDefault()?.FullName}. Datum ID - {navigationInfo.Datum.Id}");
                    }
                }
            }

            return base.GetViewModelForMetadataNavigation(fullRouteSegment, segmentDescription, navigationInfo, bundleBuilder);
        }
    }
}
