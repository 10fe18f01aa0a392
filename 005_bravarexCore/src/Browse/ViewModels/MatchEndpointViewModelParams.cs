/*
 * Holds the parameters for a match endpoint. The action is fixed to Match and sorting to None, and
 * both the match tag id and the search tab id are stored. The header and display flags pass
 * through from the caller unchanged.
 */
namespace bravarex.Core.Browse.ViewModels
{
    public class MatchEndpointViewModelParams : EndpointViewModelParams, IMatchEndpointViewModelParams
    {
        public MatchEndpointViewModelParams(string sourceHandler, string routeSegment, string mediaEndpointId, string title,
                                        bool hideHeader, uint matchTagId, uint searchTabId, bool showTrackArtwork = true, bool showTrackNumbers = true, bool hideArtworkIfEmpty = false)
        :           base(sourceHandler, routeSegment, EEndpointAction.Match, mediaEndpointId, title, hideHeader, showTrackArtwork,
                         showTrackNumbers, hideArtworkIfEmpty, Common.ViewModels.ContentSorting.EContentSortingOption.None)
        {
            MatchTagId = matchTagId;
            SearchTabId = searchTabId;
        }
    }
}
