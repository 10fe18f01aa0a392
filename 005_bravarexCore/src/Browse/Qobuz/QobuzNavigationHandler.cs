/*
 * Maps Qobuz navigation requests to prepared view models and passes anything it does not claim to
 * the base endpoint handler. Route navigation builds an endpoint root only when the segment path
 * is exactly the base segment. Metadata navigation tries the action handler first, then the
 * content-sorting handler, then a sectioned browse view for genre, favourite or purchase data,
 * then an artist page chosen by iOS version. "More" navigation opens a playlist grid. Each branch
 * that builds a view model prepares it with its parameters before returning it, and the root,
 * sectioned and grid branches also record the handler key as the bundle's media endpoint.
 */
using System;
using System.Linq;
using bravarex.Core.Browse.SelbeliaServer.ViewModels;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Common.ViewModels.ContentSorting;
using bravarex.Core.Navigation;
using bravarex.Core.Presentation;
using bravarex.Core.Support.Extensions;
using Microsoft.Maui.Devices;
using MvvmCross.ViewModels;
using CyreTro.Os.App;

namespace bravarex.Core.Browse.Qobuz
{
    internal class QobuzNavigationHandler : MediaEndpointNavigationHandler
    {
        /// <summary>
        /// Both the route path that selects the endpoint root and the segment given to the base
        /// class; the literal set as MediaEndpointId further down must stay equal to it.
        /// </summary>
        private const string kBaseSegment = "qobuz.com";

        /// <summary>
        /// Defaults the handler key to "Browse", so both the key and the source id of built view
        /// models become "Browse".
        /// </summary>
        public QobuzNavigationHandler()
            : this("Browse")
        {

        }

        public QobuzNavigationHandler(string handlerKey)
            : base(kBaseSegment, handlerKey)
        {

        }

        public override IMvxViewModel GetViewModelForRouteNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, PresentationBundleBuilder bundleBuilder)
        {
            // string.Equals here is ordinal and case-sensitive, so "qobuz.com" matches but
            // "Qobuz.com" or "qobuz.com/albums" fall through to the base handler.
            if (string.Equals(segmentDescription.Path, kBaseSegment))
            {
                bundleBuilder.SetMediaEndpoint(this.HandlerKey);
                var sectionViewModelParams = new SectionedViewModelParams(HandlerKey, fullRouteSegment)
                {
                    SourceId = this.HandlerKey,
                    MediaEndpointId = "qobuz.com",
                };
                var endpointRootSectionViewModel = new EndpointRootSectionedViewModel();
                // The view model is only usable after Prepare has received its parameters, so
                // preparation happens before it is handed back.
                endpointRootSectionViewModel.Prepare(sectionViewModelParams);
                return endpointRootSectionViewModel;
            }

            return base.GetViewModelForRouteNavigation(fullRouteSegment, segmentDescription, bundleBuilder);
        }

        public override IMvxViewModel GetViewModelForMetadataNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, NavigateMetadataInformation navigationInfo, PresentationBundleBuilder bundleBuilder)
        {
            // The order of these checks sets precedence: whatever the action handler and then the
            // content-sorting handler claim is returned before the sectioned or artist handling
            // below is considered.
            if (actionNavHandler.TryHandleMetadataNavigation(fullRouteSegment, segmentDescription, navigationInfo, bundleBuilder, out var viewModel))
            {
                return viewModel;
            }

            if (contentSortingHandler.TryHandleMetadataNavigation(fullRouteSegment, segmentDescription, navigationInfo, bundleBuilder, out viewModel))
            {
                return viewModel;
            }

            // Runs before the artist check, so a datum that qualifies for the sectioned view opens
            // the sectioned view even if it is also an artist.
            if (ShouldShowSectionViewModel(navigationInfo))
            {
                // The fifth argument is false here but true in the artist branch; the rest of the
                // argument list is identical.
                var viewModelParams = new BrowseEndpointViewModelParams(this.HandlerKey,
                                                                   fullRouteSegment,
                                                                   BaseSegment,
                                                                   string.Empty,
                                                                   false,
                                                                   navigationInfo.Datum,
                                                                   true,
                                                                   true,
                                                                   false,
                                                                   EContentSortingOption.Default);
                // The two artist branches below do not set the media endpoint on the bundle.
                bundleBuilder.SetMediaEndpoint(this.HandlerKey);
                var sectionViewModel = new BrowseSectionedViewModel();
                sectionViewModel.Prepare(viewModelParams);
                return sectionViewModel;
            }

            if (navigationInfo.Datum.IsArtist())
            {
                // Example: a device reporting 12.4 compares below 13.0 and gets the minimal artist
                // view, while 13.0 itself is not below 13.0 and gets the full ArtistViewModel.
                if (DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Version < new Version(13, 0))
                {
                    // No other option for iOS 12 as can't lazily fetch artist images, and
                    // grid view doesn't support image blur of banner image.
                    var params_ = new MinimalArtistViewModelParams(HandlerKey, fullRouteSegment, navigationInfo.MediaEndpointId, navigationInfo.Datum);
                    var vm_ = new MinimalArtistViewModel();
                    vm_.Prepare((IMinimalArtistViewModelParams)params_);
                    return vm_;
                }

                var viewModelParams = new BrowseEndpointViewModelParams(this.HandlerKey,
                                                                   fullRouteSegment,
                                                                   BaseSegment,
                                                                   string.Empty,
                                                                   true,
                                                                   navigationInfo.Datum,
                                                                   true,
                                                                   true,
                                                                   false,
                                                                   EContentSortingOption.Default);
                var artistViewModel = new ArtistViewModel();
                artistViewModel.Prepare(viewModelParams);
                return artistViewModel;
            }

            return base.GetViewModelForMetadataNavigation(fullRouteSegment, segmentDescription, navigationInfo, bundleBuilder);
        }

        public override IMvxViewModel GetViewModelForMoreNavigation(string fullRouteSegment, 
                                                                    RouteSegmentDescription segmentDescription, 
                                                                    NavigateMoreInformation navigationInfo, 
                                                                    PresentationBundleBuilder bundleBuilder)
        {
            // Any other navigate-more type goes straight to the base handler, whatever the datum
            // is.
            if (navigationInfo.Type == ENavigateMoreType.List || navigationInfo.Type == ENavigateMoreType.Browse)
            {
                // Either condition is enough: the tag id of the Playlists browse tag, or a datum
                // that is itself a playlist.
                if (navigationInfo.TagId == this.tagManager.Browse.Playlists.Id || navigationInfo.Datum.IsPlaylist())
                {
                    // Browse builds its grid from the datum, and List builds it from the Playlists
                    // tag id, even when the match came from a playlist datum. Both use ultra-wide
                    // cells.
                    IGridViewModelParams viewModelParams = navigationInfo.Type switch
                    {
                        ENavigateMoreType.Browse => new BrowseGridViewModelParams(HandlerKey, fullRouteSegment, navigationInfo.MediaEndpointId, navigationInfo.Title, navigationInfo.Datum, EGridStyle.UltraWideCells, EContentSortingOption.Default) { },
                        ENavigateMoreType.List => new ListGridViewModelParams(HandlerKey, fullRouteSegment, navigationInfo.MediaEndpointId, navigationInfo.Title, this.tagManager.Browse.Playlists.Id, EGridStyle.UltraWideCells) { }
                        ,
                        _ => throw new Exception("Navigate more type unrecognised"),
                    };

                    bundleBuilder.SetMediaEndpoint(this.HandlerKey);
                    var sectionViewModel = new GridViewModel();
                    sectionViewModel.Prepare(viewModelParams);
                    return sectionViewModel;
                }
            }
            return base.GetViewModelForMoreNavigation(fullRouteSegment, segmentDescription, navigationInfo, bundleBuilder);
        }
        
        /// <summary>
        /// Returns false for info or action requests before looking at the datum. Otherwise it
        /// returns true when any of the datum's type tags is Genres or Favourites, and in all other
        /// cases the purchases check decides.
        /// </summary>
        private bool ShouldShowSectionViewModel(NavigateMetadataInformation navigationInfo)
        {
            if (IsInfoOrAction(navigationInfo))
            {
                return false;
            }
            IMediaDatum datum = navigationInfo.Datum;

            // One matching entry among the datum's types is enough; an empty Type collection
            // yields false here.
            if (datum.Type.Any(x => x == this.tagManager.Browse.Genres || x == this.tagManager.Browse.Favourites))
            {
                return true;
            }

            return datum.IsPurchases();
        }
    }
}
