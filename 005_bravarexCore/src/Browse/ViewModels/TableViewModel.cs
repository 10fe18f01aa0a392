/*
 * Holds the table parameters for the browse, list and match endpoints, plus a table view model
 * that adds nothing to the generic endpoint behaviour. Each of the three parameter types passes
 * false for showTrackNumbers, so tables never number tracks, while the header, artwork and
 * empty-artwork flags stay the caller's choice.
 */
using bravarex.Core.Common.ViewModels.ContentSorting;
using CyreTro.Os.App;

namespace bravarex.Core.Browse.ViewModels
{
    public class BrowseTableViewModelParams : BrowseEndpointViewModelParams, IBrowseTableViewModelParams
    {
        /// <summary>
        /// Only the browse variant takes a sort option; the list and match bases fix sorting to
        /// None.
        /// </summary>
        public BrowseTableViewModelParams(string sourceHandler, string routeSegment, string mediaEndpointId, string title,
                               IMediaDatum datum, bool hideHeader = false, bool showTrackArtwork = true, bool hideArtworkIfEmpty = false, EContentSortingOption sortingOption = EContentSortingOption.Default) : base(sourceHandler, routeSegment, mediaEndpointId, title, hideHeader, datum, showTrackArtwork, false, hideArtworkIfEmpty, sortingOption)
        {
        }
    }

    public class ListTableViewModelParams : ListEndpointViewModelParams, IListTableViewModelParams
    {
        /// <summary>
        /// The tag id is forwarded into the list base, which stores it as ListTagId.
        /// </summary>
        public ListTableViewModelParams(string sourceHandler, string routeSegment, string mediaEndpointId, string title, uint tagId,
                               bool hideHeader = false, bool showTrackArtwork = true, bool hideArtworkIfEmpty = false) : base(sourceHandler, routeSegment, mediaEndpointId, title, hideHeader, tagId, showTrackArtwork, false, hideArtworkIfEmpty)        
        {
        }
    }

    public class MatchTableViewModelParams : MatchEndpointViewModelParams, IMatchTableViewModelParams
    {
        /// <summary>
        /// Both the match tag id and the search tab id are forwarded unchanged to the match base.
        /// </summary>
        public MatchTableViewModelParams(string sourceHandler, string routeSegment, string mediaEndpointId, string title,
                              uint matchTagId, uint searchTabId, bool hideHeader = false, bool showTrackArtwork = true, bool hideArtworkIfEmpty = false) : base(sourceHandler, routeSegment, mediaEndpointId, title, hideHeader, matchTagId, searchTabId, showTrackArtwork, false, hideArtworkIfEmpty)
        {
        }
    }

    /// <summary>
    /// Typed on the concrete EndpointViewModelParams base, so any of the three table parameter
    /// types above fits.
    /// </summary>
    public class TableViewModel : EndpointViewModel<EndpointViewModelParams>, ITableViewModel
    {
    }
}
