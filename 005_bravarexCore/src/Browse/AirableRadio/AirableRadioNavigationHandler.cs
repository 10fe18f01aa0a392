/*
 * Builds the view model for a metadata navigation under the airable.radio route. Entries that are
 * neither info nor action open as a track list when they are albums or playlists, and as a browse
 * table otherwise. Info and action navigations fall through to the UPnP base handler.
 */
using bravarex.Core.Navigation;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Support.Extensions;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Presentation;
using bravarex.Core.Browse.UPnP;

using MvvmCross.ViewModels;

namespace bravarex.Core.Browse.AirableRadio
{
    class AirableRadioNavigationHandler : UpnpNavigationHandler
    {
        internal const string kMediaEndpointId = "airable.radio";
        internal const string kBaseSegment = "airable.radio";

        /// <summary>
        /// With no key given, the handler registers under "Browse".
        /// </summary>
        public AirableRadioNavigationHandler()
            : this("Browse")
        {
        }

        public AirableRadioNavigationHandler(string handlerKey)
            : base(kBaseSegment, handlerKey)
        {
            
        }

        public override IMvxViewModel GetViewModelForMetadataNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, NavigateMetadataInformation navigationInfo, PresentationBundleBuilder bundleBuilder)
        {
            var datum = navigationInfo.Datum;

            if (!IsInfoOrAction(navigationInfo))
            {
                // This is set before either view model is built, so both branches record the
                // handler key as the presentation's media endpoint.
                bundleBuilder.SetMediaEndpoint(HandlerKey);

                bool isAlbum = datum.IsAlbum();
                bool isPlaylist = datum.IsPlaylist();

                if (isAlbum || isPlaylist)
                {
                    // The track list takes its endpoint id from the navigation info, while the
                    // table below passes the fixed kMediaEndpointId.
                    TrackListViewModelParams viewModelParams = new TrackListViewModelParams(HandlerKey, fullRouteSegment, navigationInfo.MediaEndpointId, datum, true, isPlaylist, false, true);
                    TrackListViewModel viewModel = new TrackListViewModel();
                    viewModel.Prepare(viewModelParams);
                    
                    return viewModel;
                }

                // Any datum that is neither album nor playlist lands here, with default content
                // sorting.
                BrowseTableViewModelParams viewModelParams2 = new BrowseTableViewModelParams(HandlerKey, fullRouteSegment, kMediaEndpointId, string.Empty, datum, true, true, true, ContentSorting.EContentSortingOption.Default);

                TableViewModel viewModel2 = new TableViewModel();
                viewModel2.Prepare(viewModelParams2);

                return viewModel2;
            }

            return base.GetViewModelForMetadataNavigation(fullRouteSegment, segmentDescription, navigationInfo, bundleBuilder);
        }
    }
}
