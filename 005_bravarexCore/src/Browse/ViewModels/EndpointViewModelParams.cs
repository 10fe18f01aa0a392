/*
 * Holds the options an endpoint view model is opened with. The constructor sets every display and
 * routing option and passes the source handler and route segment to the base class. Its properties
 * have private setters, so they cannot change after construction.
 */
using CyreTro.Os.App;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Common.ViewModels.ContentSorting;

namespace bravarex.Core.Browse.ViewModels
{
    public class EndpointViewModelParams : BravarexViewModelParams, IEndpointViewModelParams
    {
        public EndpointViewModelParams(string sourceHandler, string routeSegment, EEndpointAction endpointAction, string mediaEndpointId, string title, bool hideHeader, bool showTrackArtwork, bool showTrackNumbers, bool hideArtworkIfEmpty, EContentSortingOption contentSortingOption = EContentSortingOption.None)
            : base(sourceHandler, routeSegment)
        {
            this.EndpointAction = endpointAction;
            this.MediaEndpointId = mediaEndpointId;
            this.Title = title;
            this.HideHeader = hideHeader;
            // Defaults to None when the caller gives no sorting option.
            this.ContentSortingOption = contentSortingOption;
            this.ShowTrackArtwork = showTrackArtwork;
            this.ShowTrackNumbers = showTrackNumbers;
            this.HideArtworkIfEmpty = hideArtworkIfEmpty;
        }

        public string Title { get; private set; }
        public EEndpointAction EndpointAction { get; private set; }
        public EContentSortingOption ContentSortingOption { get; private set; }
        public bool HideHeader { get; private set; }
        public string MediaEndpointId { get; private set; }
        public bool ShowTrackArtwork { get; private set; }
        public bool ShowTrackNumbers { get; private set; }
        public bool HideArtworkIfEmpty { get; private set; }

        /// <summary>
        /// The constructor never sets these four, so they stay null or zero unless a subclass
        /// assigns them.
        /// </summary>
        public IMediaDatum Datum { get; protected set; }
        public uint ListTagId { get; protected set; }
        public uint SearchTabId { get; protected set; }
        public uint MatchTagId { get; protected set; }
    }
}
