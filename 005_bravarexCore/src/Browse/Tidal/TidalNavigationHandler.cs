/*
 * Routing takes two entry points. A route navigation whose path is exactly the base segment builds
 * the Tidal root page, and any other path goes to the base handler. A metadata navigation is
 * offered first to the inherited action handler, then to the content sorting handler, then to this
 * class's own genre, favourites and artist routing, and last to the base handler. The first one
 * that produces a view model wins. Every page built here first marks the bundle with this
 * handler's key as its media endpoint.
 */
using System.Linq;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Common.ViewModels.ContentSorting;
using bravarex.Core.Navigation;
using bravarex.Core.Presentation;
using bravarex.Core.Support.Extensions;
using MvvmCross.ViewModels;
using CyreTro.Os.App;

namespace bravarex.Core.Browse.Tidal
{
    /// <summary>
    /// Routes Tidal's browse navigation like the other sectioned streaming services: the root and
    /// genre or favourites pages are sectioned, artists get the artist page, and everything else
    /// falls through to the base handler.
    /// </summary>
    internal class TidalNavigationHandler : MediaEndpointNavigationHandler
    {
        /// <summary>
        /// The same value is the handler key given to the base class and the exact path that
        /// identifies the Tidal root.
        /// </summary>
        private const string kBaseSegment = "tidalhifi.com";

        public TidalNavigationHandler()
            : base(kBaseSegment, "Browse")
        {
        }

        public override IMvxViewModel GetViewModelForRouteNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, PresentationBundleBuilder bundleBuilder)
        {
            // string.Equals is an ordinal, case-sensitive comparison, so only the bare root path
            // matches. A deeper path such as "tidalhifi.com/x" falls through to the base handler.
            if (string.Equals(segmentDescription.Path, kBaseSegment))
            {
                bundleBuilder.SetMediaEndpoint(this.HandlerKey);
                var sectionViewModelParams = new SectionedViewModelParams(HandlerKey, fullRouteSegment)
                {
                    SourceId = this.HandlerKey,
                    MediaEndpointId = kBaseSegment,
                };
                var endpointRootSectionViewModel = new EndpointRootSectionedViewModel();
                endpointRootSectionViewModel.Prepare(sectionViewModelParams);
                return endpointRootSectionViewModel;
            }

            return base.GetViewModelForRouteNavigation(fullRouteSegment, segmentDescription, bundleBuilder);
        }

        public override IMvxViewModel GetViewModelForMetadataNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, NavigateMetadataInformation navigationInfo, PresentationBundleBuilder bundleBuilder)
        {
            // The action handler runs before the sorting handler, so an action navigation never
            // reaches the sorting or sectioned routing below.
            if (actionNavHandler.TryHandleMetadataNavigation(fullRouteSegment, segmentDescription, navigationInfo, bundleBuilder, out var viewModel))
            {
                return viewModel;
            }

            if (contentSortingHandler.TryHandleMetadataNavigation(fullRouteSegment, segmentDescription, navigationInfo, bundleBuilder, out viewModel))
            {
                return viewModel;
            }

            // Info and action navigations skip the genre, favourites and artist routing and go
            // straight to the base handler.
            if (!IsInfoOrAction(navigationInfo))
            {
                var datum = navigationInfo.Datum;
                // The datum is sectioned if any entry in its Type list is the Genres tag or the
                // Favourites tag. Because this is checked before IsArtist, an artist datum that
                // also carries one of these tags gets the sectioned page.
                var isSectioned = datum.Type.Any(x => x == this.tagManager.Browse.Genres || x == this.tagManager.Browse.Favourites);
                if (isSectioned || datum.IsArtist())
                {
                    // The fifth argument is true only for the artist page, and the title is left
                    // empty.
                    var viewModelParams = new BrowseEndpointViewModelParams(this.HandlerKey, fullRouteSegment, BaseSegment, string.Empty,
                                                                            !isSectioned, datum, true, true, false, EContentSortingOption.Default);
                    bundleBuilder.SetMediaEndpoint(this.HandlerKey);
                    // Compiling this line needs ArtistViewModel to derive from
                    // BrowseSectionedViewModel. For example, a Genres datum gets a
                    // BrowseSectionedViewModel, and an untagged artist gets an ArtistViewModel.
                    BrowseSectionedViewModel endpointViewModel = isSectioned ? new BrowseSectionedViewModel() : new ArtistViewModel();
                    endpointViewModel.Prepare(viewModelParams);
                    return endpointViewModel;
                }
            }

            return base.GetViewModelForMetadataNavigation(fullRouteSegment, segmentDescription, navigationInfo, bundleBuilder);
        }
    }
}
