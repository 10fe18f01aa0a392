/*
 * Holds the parameters for a list endpoint. The action is fixed to List and sorting to None, so
 * callers cannot pick a sort, and the given tag id is stored as ListTagId.
 */
namespace bravarex.Core.Browse.ViewModels
{
    public class ListEndpointViewModelParams : EndpointViewModelParams, IListEndpointViewModelParams
    {
        public ListEndpointViewModelParams(string sourceHandler, string routeSegment, string mediaEndpointId, string title,
                               bool hideHeader, uint tagId, bool showTrackArtwork = true, bool showTrackNumbers = true, bool hideArtworkIfEmpty = false)
        :           base(sourceHandler, routeSegment, EEndpointAction.List, mediaEndpointId, title, hideHeader, showTrackArtwork,
                         showTrackNumbers, hideArtworkIfEmpty, Common.ViewModels.ContentSorting.EContentSortingOption.None)
        {
            ListTagId = tagId;
        }
    }
}
