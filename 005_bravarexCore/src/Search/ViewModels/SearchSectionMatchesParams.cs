/*
 * Parameters for one search-results section. They carry everything the base match-endpoint
 * parameters need, plus a content type the section view model exposes directly.
 */
using bravarex.Core.Browse.ViewModels;

namespace bravarex.Core.Search.ViewModels
{
    public class SearchSectionMatchesParams : MatchEndpointViewModelParams, ISearchSectionMatchesParams
    {
        public SearchSectionMatchesParams(string sourceHandler, string mediaEndpointId, string title, bool hideHeader,
                                          uint matchTagId, uint searchTabId, ESectionContentType contentType,
                                          bool showTrackArtwork = true, bool showTrackNumbers = true,
                                          bool hideArtworkIfEmpty = false)
            : base(sourceHandler, string.Empty, mediaEndpointId, title, hideHeader, matchTagId, searchTabId,
                   showTrackArtwork, showTrackNumbers, hideArtworkIfEmpty)
        {
            ContentType = contentType;
        }

        public ESectionContentType ContentType { get; }
    }
}
