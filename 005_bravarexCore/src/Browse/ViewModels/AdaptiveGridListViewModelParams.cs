using CyreTro.Os.App;

namespace bravarex.Core.Browse.ViewModels
{
    /// <summary>
    /// Adaptive grid/list over a browsed item; the layout button is left to the view model.
    /// </summary>
    public class BrowseAdaptiveGridListViewModelParams : BrowseEndpointViewModelParams, IAdaptiveGridListViewModelParams
    {
        public BrowseAdaptiveGridListViewModelParams(string sourceHandler, string routeSegment, string mediaEndpointId, string title, IMediaDatum datum)
            : base(sourceHandler, routeSegment, mediaEndpointId, title, false, datum)
        {
        }

        public bool ForceHideLayoutButton => false;
    }

    /// <summary>
    /// Adaptive grid/list over a tagged list, with the caller deciding whether the layout button
    /// is hidden.
    /// </summary>
    public class ListAdaptiveGridListViewModelParams : ListEndpointViewModelParams, IAdaptiveGridListViewModelParams
    {
        public ListAdaptiveGridListViewModelParams(string sourceHandler, string routeSegment, string mediaEndpointId, string title, uint tagId,
                                                   bool hideHeader, bool showTrackArtwork, bool showTrackNumbers, bool forceHideLayoutButton)
            : base(sourceHandler, routeSegment, mediaEndpointId, title, hideHeader, tagId, showTrackArtwork, showTrackNumbers)
        {
            ForceHideLayoutButton = forceHideLayoutButton;
        }

        public bool ForceHideLayoutButton { get; }
    }
}
