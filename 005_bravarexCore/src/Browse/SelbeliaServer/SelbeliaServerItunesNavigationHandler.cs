/*
 * Routes navigation for one media endpoint to view models and hands any case it does not match to
 * the base handler. Route navigation to the endpoint's own base segment builds a root sectioned
 * view model. It picks the legacy root type when the endpoint cached in the Redux store does not
 * report tab support. Metadata navigation to a folder item opens a table view model of that
 * folder. 'More' list navigation for the audio tracks tag or the global hash tag opens a list
 * table view model. Each handled case records the media endpoint on the bundle builder, builds
 * parameters, calls Prepare and returns the model.
 */
using System;
using bravarex.Core.Browse.SelbeliaServer.ViewModels;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Common.ViewModels.ContentSorting;
using bravarex.Core.Navigation;
using bravarex.Core.Presentation;
using bravarex.Core.Support.Extensions;
using bravarex.Core.ValueConverters.MediaMetadata;
using MvvmCross;
using MvvmCross.ViewModels;

namespace bravarex.Core.Browse.SelbeliaServer
{
    class SelbeliaServerItunesNavigationHandler : MediaEndpointNavigationHandler
    {
        /// <summary>
        /// Uses "Browse" as the handler key when none is given.
        /// </summary>
        public SelbeliaServerItunesNavigationHandler(string mediaEndpointId)
            : this(mediaEndpointId, "Browse")
        {
        }

        public SelbeliaServerItunesNavigationHandler(string mediaEndpointId, string handlerKey)
            : base(mediaEndpointId, handlerKey)
        {
        }

        public override IMvxViewModel GetViewModelForRouteNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, PresentationBundleBuilder bundleBuilder)
        {
            // Only a segment whose path equals the endpoint's base segment is handled here; any
            // other path goes to the base handler.
            if (segmentDescription.Path == BaseSegment)
            {
                // Reads the endpoint's cached description from the current store state, keyed by
                // the base segment, to learn whether it supports tabs.
                var cachedEndpoint = Mvx.IoCProvider.Resolve<Redux.IStore<AppState>>().GetState()
                    .Browse.MediaEndpointCache[BaseSegment];

                bundleBuilder.SetMediaEndpoint(BaseSegment);
                var modelParams = new SectionedViewModelParams(HandlerKey, fullRouteSegment) { SourceId = HandlerKey, MediaEndpointId = BaseSegment };

                // Both choices are EndpointRootSectionedViewModel instances, so the same Prepare
                // call with the same params works for either.
                EndpointRootSectionedViewModel viewModel = cachedEndpoint.SupportsTabs ?
                    new EndpointRootSectionedViewModel() :
                    new LegacySelbeliaServerItunesRootViewModel();

                viewModel.Prepare(modelParams);
                return viewModel;
            }

            return base.GetViewModelForRouteNavigation(fullRouteSegment, segmentDescription, bundleBuilder);
        }

        public override IMvxViewModel GetViewModelForMetadataNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, NavigateMetadataInformation navigationInfo, PresentationBundleBuilder bundleBuilder)
        {
            // Info or action navigation goes to the base handler even when the datum is a folder.
            if (!IsInfoOrAction(navigationInfo) && navigationInfo.Datum.IsFolder())
            {
                var modelParams = new BrowseTableViewModelParams(HandlerKey, fullRouteSegment, navigationInfo.MediaEndpointId, string.Empty, navigationInfo.Datum, true, true, false, EContentSortingOption.Default);
                bundleBuilder.SetMediaEndpoint(HandlerKey);
                var viewModel = new TableViewModel();
                viewModel.Prepare(modelParams);
                return viewModel;
            }

            return base.GetViewModelForMetadataNavigation(fullRouteSegment, segmentDescription, navigationInfo, bundleBuilder);
        }

        public override IMvxViewModel GetViewModelForMoreNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, NavigateMoreInformation navigationInfo, PresentationBundleBuilder bundleBuilder)
        {
            // The two list branches build identical params and differ only in which tag id they
            // match; other types or tags fall through to the base handler.
            if (navigationInfo.Type == ENavigateMoreType.List && navigationInfo.TagId == tagManager.Audio.Tracks.Id)
            {
                var modelParams = new ListTableViewModelParams(HandlerKey, fullRouteSegment, navigationInfo.MediaEndpointId, navigationInfo.Title, navigationInfo.TagId, false, true, false);
                bundleBuilder.SetMediaEndpoint(HandlerKey);
                var viewModel = new TableViewModel();
                viewModel.Prepare(modelParams);
                return viewModel;
            }
            else if(navigationInfo.Type == ENavigateMoreType.List && navigationInfo.TagId == tagManager.Global.Hash.Id)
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
