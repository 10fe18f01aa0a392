/*
 * Maps Deezer routes and navigation requests to the matching view models. A route that is exactly
 * the Deezer segment opens the root screen. "More" requests open a sectioned browse screen for
 * expandable containers, or a table for playlists. Plain metadata requests for podcasts, genres
 * and artists open their own screens. Every case not matched here is passed to the base handler.
 */
using System;
using Microsoft.Maui.Devices;
using MvvmCross.ViewModels;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Common.ViewModels.ContentSorting;
using bravarex.Core.Navigation;
using bravarex.Core.Presentation;
using bravarex.Core.Search.ViewModels;
using bravarex.Core.Support.Extensions;
using CyreTro.Os.App;
using bravarex.Core.ValueConverters.MediaMetadata;

namespace bravarex.Core.Browse.Deezer
{
    internal class DeezerNavigationHandler : MediaEndpointNavigationHandler
    {
        internal const string kMediaEndpointId = "deezer.com";
        /// <summary>
        /// The route segment and the media endpoint id are the same string, so either can stand for
        /// the other when matching.
        /// </summary>
        internal const string kBaseSegment = kMediaEndpointId;

        public DeezerNavigationHandler() : this("Browse")
        { }

        public DeezerNavigationHandler(string handlerKey) : base(kBaseSegment, handlerKey)
        { }

        public override IMvxViewModel GetViewModelForRouteNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, PresentationBundleBuilder bundleBuilder)
        {
            if (segmentDescription.Path == kBaseSegment)
            {
                // The bundle is bound to the handler key here, not to the endpoint id.
                bundleBuilder.SetMediaEndpoint(HandlerKey);

                // The root gets no datum (null) and an empty string. The fifth argument is true,
                // the same position that the artist branch below names hideHeader.
                BrowseEndpointViewModelParams viewModelParams = new BrowseEndpointViewModelParams(HandlerKey, fullRouteSegment, kBaseSegment, string.Empty, true, null);
                DeezerV2RootViewModel deezerRootViewModel = new DeezerV2RootViewModel();
                deezerRootViewModel.Prepare(viewModelParams);
                return deezerRootViewModel;
            }

            return base.GetViewModelForRouteNavigation(fullRouteSegment, segmentDescription, bundleBuilder);
        }

        public override IMvxViewModel GetViewModelForMoreNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, NavigateMoreInformation navigationInfo, PresentationBundleBuilder bundleBuilder)
        {
            IMediaDatum datum = navigationInfo.Datum;

            // This check runs before the playlist check. A datum that is both expandable and a
            // playlist therefore opens the sectioned view, not the table.
            if (datum.IsExpandableTo(tagManager.Container.Title))
            {
                // Unlike the route branch, the "More" branches leave the bundle's media endpoint
                // unchanged.
                BrowseEndpointViewModelParams viewModelParams = new BrowseEndpointViewModelParams(HandlerKey, fullRouteSegment, navigationInfo.MediaEndpointId, string.Empty, false, navigationInfo.Datum);
                BrowseSectionedViewModel browseViewModel = new BrowseSectionedViewModel();
                browseViewModel.Prepare(viewModelParams);
                return browseViewModel;
            }

            if (datum.IsPlaylist())
            {
                // The table title is computed up front by converting the datum's metadata with no
                // culture.
                BrowseTableViewModelParams viewModelParams = new BrowseTableViewModelParams(HandlerKey, fullRouteSegment, navigationInfo.MediaEndpointId, MediaMetadataTitleValueConverter.Convert((IMediaMetadata)navigationInfo.Datum, null), navigationInfo.Datum, false);
                TableViewModel viewModel = new TableViewModel();
                viewModel.Prepare(viewModelParams);
                return viewModel;
            }

            return base.GetViewModelForMoreNavigation(fullRouteSegment, segmentDescription, navigationInfo, bundleBuilder);
        }

        public override IMvxViewModel GetViewModelForMetadataNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, NavigateMetadataInformation navigationInfo, PresentationBundleBuilder bundleBuilder)
        {
            // Only plain browse requests are handled here; any other navigation type, or a
            // datum that is not a podcast, genre or artist, goes to the base handler.
            if (navigationInfo.SpecialNavigationType == ESpecialNavigationType.None)
            {
                if (navigationInfo.Datum.IsPodcast())
                {
                    // Podcasts open a track list with both flags true. The cloud playlist handler
                    // opens playlists with both flags false.
                    TrackListViewModelParams viewModelParams = new TrackListViewModelParams(HandlerKey, fullRouteSegment, navigationInfo.MediaEndpointId, navigationInfo.Datum, true, true);
                    TrackListViewModel viewModel = new TrackListViewModel();
                    viewModel.Prepare(viewModelParams);
                    return viewModel;
                }
                else if (navigationInfo.Datum.IsGenre())
                {
                    // Genre browsing uses this handler's base segment rather than the endpoint id
                    // carried by the request.
                    BrowseEndpointViewModelParams viewModelParams = new BrowseEndpointViewModelParams(HandlerKey, fullRouteSegment, BaseSegment, string.Empty, false, navigationInfo.Datum);

                    bundleBuilder.SetMediaEndpoint(HandlerKey);

                    BrowseSectionedViewModel viewModel = new BrowseSectionedViewModel();
                    viewModel.Prepare(viewModelParams);
                    return viewModel;
                }
                else if (navigationInfo.Datum.IsArtist())
                {
                    // Only iOS versions below 13.0 get the minimal artist screen: 12.4 compares
                    // less than 13.0 and takes this branch, while 13.0 or any non-iOS platform
                    // gets the full ArtistViewModel.
                    if (DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Version < new Version(13, 0))
                    {
                        MinimalArtistViewModelParams viewModelParams = new MinimalArtistViewModelParams(HandlerKey, fullRouteSegment, navigationInfo.MediaEndpointId, navigationInfo.Datum);
                        MinimalArtistViewModel viewModel = new MinimalArtistViewModel();
                        viewModel.Prepare(viewModelParams);
                        return viewModel;
                    }
                    else
                    {
                        // Unlike the minimal screen, the full artist screen is built against the
                        // base segment with the header hidden.
                        BrowseEndpointViewModelParams viewModelParams = new BrowseEndpointViewModelParams(HandlerKey, fullRouteSegment, BaseSegment, string.Empty, hideHeader: true, navigationInfo.Datum);
                        ArtistViewModel viewModel = new ArtistViewModel();
                        viewModel.Prepare(viewModelParams);
                        return viewModel;
                    }
                }
            }

            return base.GetViewModelForMetadataNavigation(fullRouteSegment, segmentDescription, navigationInfo, bundleBuilder);
        }
    }
}
