/*
 * Holds the parameters for a browse endpoint. It fixes the action to Browse, passes the display
 * flags and sort option through to the shared base, and keeps the media datum being browsed.
 */
using CyreTro.Os.App;

namespace bravarex.Core.Browse.ViewModels
{
    public class BrowseEndpointViewModelParams : EndpointViewModelParams, IBrowseEndpointViewModelParams
    {
        public BrowseEndpointViewModelParams(string sourceHandler, string routeSegment, string mediaEndpointId, string title,
                                         bool hideHeader, IMediaDatum datum, bool showTrackArtwork = true, bool showTrackNumbers = true, bool hideArtworkIfEmpty = false, Common.ViewModels.ContentSorting.EContentSortingOption contentSortingOption = Common.ViewModels.ContentSorting.EContentSortingOption.Default)
        :           base(sourceHandler, routeSegment, EEndpointAction.Browse, mediaEndpointId, title, hideHeader, showTrackArtwork,
                         showTrackNumbers, hideArtworkIfEmpty, contentSortingOption)
        {
            Datum = datum;
        }
    }
}
