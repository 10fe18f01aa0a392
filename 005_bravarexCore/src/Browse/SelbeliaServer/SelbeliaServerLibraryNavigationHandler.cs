/*
 * Routes navigation for one media endpoint's library to view models and hands every case it does
 * not match to the base handler. Metadata navigation with no special navigation type, to a genre,
 * composer or artist item, opens a standard-cell grid titled by converting that item through the
 * title converter. Route navigation to the endpoint's base segment builds a root sectioned view
 * model. It uses the legacy library root when the endpoint cached in the Redux store lacks tab
 * support. 'More' list navigation for the rising tag opens a list table view model.
 */
using System;
using bravarex.Core.Browse.SelbeliaServer.ViewModels;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Navigation;
using bravarex.Core.Presentation;
using bravarex.Core.Support.Extensions;
using bravarex.Core.ValueConverters.MediaMetadata;
using MvvmCross;
using MvvmCross.ViewModels;

namespace bravarex.Core.Browse.SelbeliaServer
{
    class SelbeliaServerLibraryNavigationHandler : MediaEndpointNavigationHandler
    {
        /// <summary>
        /// Uses "Browse" as the handler key when none is given.
        /// </summary>
        public SelbeliaServerLibraryNavigationHandler(string mediaEndpointId)
            : this(mediaEndpointId, "Browse")
        {
        }

        public SelbeliaServerLibraryNavigationHandler(string mediaEndpointId, string handlerKey)
            : base(mediaEndpointId, handlerKey)
        {
        }

        public override IMvxViewModel GetViewModelForMetadataNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, NavigateMetadataInformation navigationInfo, PresentationBundleBuilder bundleBuilder)
        {
            // Any special navigation type, or an item of another kind, falls through to the base
            // handler.
            if (navigationInfo.SpecialNavigationType == ESpecialNavigationType.None &&
                (navigationInfo.Datum.IsGenre() || navigationInfo.Datum.IsComposer() || navigationInfo.Datum.IsArtist()))
            {

                // The grid title comes from the item's metadata via the converter and tagManager,
                // not from a title carried in navigationInfo.
                string title = MediaMetadataTitleValueConverter.Convert(navigationInfo.Datum, tagManager);
                var modelParams = new BrowseGridViewModelParams(HandlerKey, fullRouteSegment, navigationInfo.MediaEndpointId, title,
                    navigationInfo.Datum, Browse.ViewModels.EGridStyle.StandardCells, Common.ViewModels.ContentSorting.EContentSortingOption.Default);

                var viewModel = new GridViewModel();
                viewModel.Prepare(modelParams);
                return viewModel;
            }

            return base.GetViewModelForMetadataNavigation(fullRouteSegment, segmentDescription, navigationInfo, bundleBuilder);
        }

        public override IMvxViewModel GetViewModelForRouteNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, PresentationBundleBuilder bundleBuilder)
        {
            if (segmentDescription.Path == BaseSegment)
            {
                // Looks up the cached endpoint by base segment in the current store state; its
                // SupportsTabs flag picks the root view model type.
                var cachedEndpoint = Mvx.IoCProvider.Resolve<Redux.IStore<AppState>>().GetState()
                    .Browse.MediaEndpointCache[BaseSegment];

                bundleBuilder.SetMediaEndpoint(BaseSegment);
                var modelParams = new SectionedViewModelParams(HandlerKey, fullRouteSegment) { SourceId = HandlerKey, MediaEndpointId = BaseSegment };

                // The legacy library root is assigned to an EndpointRootSectionedViewModel
                // variable, so it derives from that type and takes the same params.
                EndpointRootSectionedViewModel viewModel = cachedEndpoint.SupportsTabs ?
                    new EndpointRootSectionedViewModel() :
                    new LegacySelbeliaServerLibraryRootViewModel();

                viewModel.Prepare(modelParams);
                return viewModel;
            }

            return base.GetViewModelForRouteNavigation(fullRouteSegment, segmentDescription, bundleBuilder);
        }

        public override IMvxViewModel GetViewModelForMoreNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, NavigateMoreInformation navigationInfo, PresentationBundleBuilder bundleBuilder)
        {
            // Only list-type 'more' navigation for the rising tag is handled; other types or tags
            // go to the base handler.
            if (navigationInfo.Type == ENavigateMoreType.List && navigationInfo.TagId == tagManager.Browse.Rising.Id)
            {
                var modelParams = new ListTableViewModelParams(HandlerKey, fullRouteSegment, navigationInfo.MediaEndpointId, navigationInfo.Title, navigationInfo.TagId, false, true, false);
                bundleBuilder.SetMediaEndpoint(HandlerKey);
                var viewModel = new TableViewModel();
                viewModel.Prepare(modelParams);
                return viewModel;
            }

            return base.GetViewModelForMoreNavigation(fullRouteSegment, segmentDescription, navigationInfo, bundleBuilder);
        }
    }
}
