/*
 * Turns TuneIn navigation requests into prepared view models. The exact root segment gives a
 * TuneInRootViewModel. Metadata navigation that is neither info nor action gives a
 * TrackListViewModel for radio shows and a TableViewModel for anything else. All other requests
 * fall through to the base handler, and each branch that builds a view model first records
 * HandlerKey as the bundle's media endpoint.
 */
using bravarex.Core.Browse.TuneIn.ViewModels;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Common.ViewModels.ContentSorting;
using bravarex.Core.Navigation;
using bravarex.Core.Presentation;
using bravarex.Core.Support.Extensions;

using MvvmCross.ViewModels;

using CyreTro.Os.App;

namespace bravarex.Core.Browse.TuneIn
{
    internal class TuneInNavigationHandler : MediaEndpointNavigationHandler
    {
        /// <summary>
        /// The endpoint id and the base route segment share the value "tunein.com" but are kept as
        /// separate constants, one for data lookups and one for route matching.
        /// </summary>
        internal const string kMediaEndpointId = "tunein.com";
        internal const string kBaseSegment = "tunein.com";
        /// <summary>
        /// Uses "Browse" as the handler key when none is supplied.
        /// </summary>
        public TuneInNavigationHandler() : this("Browse")
        {
        }
        public TuneInNavigationHandler(string handlerKey) : base(kBaseSegment, handlerKey)
        {
        }

        public override IMvxViewModel GetViewModelForRouteNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription,  PresentationBundleBuilder bundleBuilder)
        {
            // Only an exact match on the root path builds the root view; deeper paths fall through
            // to the base handler.
            if (segmentDescription.Path == kBaseSegment)
            {
                bundleBuilder.SetMediaEndpoint(HandlerKey);
                // The root table is given no datum (null) because it lists the endpoint's top
                // level rather than any item.
                var viewModelArgs = new BrowseTableViewModelParams(HandlerKey, fullRouteSegment, kMediaEndpointId, string.Empty, null, true, false, true, EContentSortingOption.Default);
                var tableViewModel = new TuneInRootViewModel();
                tableViewModel.Prepare(viewModelArgs);
                return tableViewModel;
            }

            return base.GetViewModelForRouteNavigation(fullRouteSegment, segmentDescription, bundleBuilder);
        }

        public override IMvxViewModel GetViewModelForMetadataNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, NavigateMetadataInformation navigationInfo, PresentationBundleBuilder bundleBuilder)
        {
            var datum = navigationInfo.Datum;

            // Info and action navigations skip both branches and are handled by the base class.
            if (!IsInfoOrAction(navigationInfo))
            {
                bundleBuilder.SetMediaEndpoint(HandlerKey);
                if (datum.IsRadioShow())
                {
                    // This branch takes the endpoint id from navigationInfo, while the table
                    // branch below uses kMediaEndpointId.
                    var viewModelArgs = new TrackListViewModelParams(HandlerKey, fullRouteSegment, navigationInfo.MediaEndpointId, datum, true, false, false, true);
                    var viewModel = new TrackListViewModel();
                    viewModel.Prepare(viewModelArgs);
                    return viewModel;
                }
                else
                {
                    var viewModelArgs = new BrowseTableViewModelParams(HandlerKey, fullRouteSegment, kMediaEndpointId, string.Empty, datum, true, true, true, EContentSortingOption.Default);
                    var viewModel = new TableViewModel();
                    viewModel.Prepare(viewModelArgs);
                    return viewModel;
                }
                
            }

            return base.GetViewModelForMetadataNavigation(fullRouteSegment, segmentDescription, navigationInfo, bundleBuilder);
        }


    }
}
