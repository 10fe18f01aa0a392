/*
 * Turns navigation requests for one media endpoint's handler key into prepared view models. Route
 * navigations try the action handler, then the fixed-term search route, then the base class.
 * Metadata navigations try actions, then content sorting, then send special navigations or those
 * without a datum to the base class; the rest become a track list for a user playlist or a browse
 * table. More navigations build a table for the browse, list and search types. Each view model
 * built here records the handler key as the bundle's media endpoint and is prepared before it is
 * returned.
 */
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Browse.ViewModels.Endpoints;
using bravarex.Core.Common.ViewModels.Actions;
using bravarex.Core.Common.ViewModels.ContentSorting;
using bravarex.Core.Navigation;
using bravarex.Core.Presentation;
using bravarex.Core.ValueConverters.MediaMetadata;
using CyreTro.Os.App;
using CyreTro.Os.App.Support.Types;
using MvvmCross.ViewModels;

namespace bravarex.Core.Browse
{
    /// <summary>
    /// Base of the handlers of one media endpoint's browse routes: actions and sorting sheets, a track list for a user's
    /// playlist, a plain table for anything else browsable, the "more" pages and the fixed-term search.
    /// </summary>
    internal abstract class MediaEndpointNavigationHandler : NavigationHandlerBase
    {
        /// <summary>
        /// These are the route path and its query keys. NavigateToFixedTermSearch writes them and
        /// GetViewModelForRouteNavigation reads them back, so both sides must keep to these names.
        /// </summary>
        private const string kFixedTermSearchRoute = "fixed-term-search";
        private const string kEndpointId = "mepId";
        private const string kTerm = "term";
        private const string kTag = "tag";

        /// <summary>
        /// Each handler makes its own tag manager, which its title converter shares.
        /// </summary>
        protected readonly ITagManager tagManager;
        protected readonly ActionNavigationHandler actionNavHandler;
        protected readonly ContentSortingNavigationHandler contentSortingHandler;
        protected readonly MediaMetadataTitleValueConverter titleValueConverter;

        protected MediaEndpointNavigationHandler(string baseSegment, string handlerKey)
            : base(handlerKey, baseSegment)
        {
            tagManager = new TagManager();
            actionNavHandler = new ActionNavigationHandler(handlerKey, handlerKey);
            // The action and sorting handlers are asked before this handler's own logic in the
            // navigation methods below, so routes they claim never reach it.
            contentSortingHandler = new ContentSortingNavigationHandler(handlerKey, handlerKey);
            titleValueConverter = new MediaMetadataTitleValueConverter(tagManager);
        }

        /// <summary>
        /// Any special navigation (actions, pins, sorting, information, artwork, artist) is not a plain browse.
        /// </summary>
        protected static bool IsInfoOrAction(NavigateMetadataInformation navigationInfo)
        {
            return navigationInfo.SpecialNavigationType != ESpecialNavigationType.None;
        }

        /// <summary>
        /// Adds to a navigation chain the Browse steps that open the search of one endpoint for a fixed term.
        /// </summary>
        public static void NavigateToFixedTermSearch(IMultiNavigation navChain, string mediaEndpointId, string term, ITag tag)
        {
            // The Browse tab is reset to its root and the search is pushed onto it. The endpoint
            // id and term are percent-escaped so that '&', '=' or '?' in them cannot split the
            // query, and the tag goes by its numeric id. For example, endpoint "a&b" and term "x
            // y" give "fixed-term-search?mepId=a%26b&term=x%20y&tag=" followed by the tag id.
            navChain.NavigateRoot("Browse")
                    .NavigateInto("Browse", $"{kFixedTermSearchRoute}?{kEndpointId}={Uri.EscapeDataString(mediaEndpointId)}&{kTerm}={Uri.EscapeDataString(term)}&{kTag}={tag.Id}");
        }

        public override IMvxViewModel? GetViewModelForRouteNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, PresentationBundleBuilder bundleBuilder)
        {
            // Action routes are tried before this handler's own fixed-term search route.
            if (actionNavHandler.TryHandleRouteNavigation(fullRouteSegment, segmentDescription, bundleBuilder, out var actionViewModel))
            {
                return actionViewModel;
            }
            if (segmentDescription.Path == kFixedTermSearchRoute)
            {
                var query = segmentDescription.Query;
                // This undoes the escaping done by NavigateToFixedTermSearch.
                var endpointId = Uri.UnescapeDataString(query[kEndpointId]);
                var viewModelParams = new FixedSeachTermEndpointViewModelParams(HandlerKey, fullRouteSegment, endpointId,
                    Uri.UnescapeDataString(query[kTerm]), tagManager[uint.Parse(query[kTag])]);
                // The handler key is recorded as the bundle's media endpoint before the view model
                // is returned, as in every branch here that builds one.
                bundleBuilder.SetMediaEndpoint(HandlerKey);
                var viewModel = new FixedSearchTermEndpointViewModel();
                viewModel.Prepare(viewModelParams);
                return viewModel;
            }
            return base.GetViewModelForRouteNavigation(fullRouteSegment, segmentDescription, bundleBuilder);
        }

        public override IMvxViewModel? GetViewModelForMetadataNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, NavigateMetadataInformation navigationInfo, PresentationBundleBuilder bundleBuilder)
        {
            if (actionNavHandler.TryHandleMetadataNavigation(fullRouteSegment, segmentDescription, navigationInfo, bundleBuilder, out var viewModel))
            {
                return viewModel;
            }
            // Sorting is asked only after actions decline the navigation, and a plain browse is
            // reached only when neither claims it.
            if (contentSortingHandler.TryHandleMetadataNavigation(fullRouteSegment, segmentDescription, navigationInfo, bundleBuilder, out viewModel))
            {
                return viewModel;
            }
            // Special navigations, and any navigation without a datum, go to the base handler,
            // because everything below reads the datum.
            if (IsInfoOrAction(navigationInfo) || navigationInfo.Datum == null)
            {
                return base.GetViewModelForMetadataNavigation(fullRouteSegment, segmentDescription, navigationInfo, bundleBuilder);
            }
            bundleBuilder.SetMediaEndpoint(HandlerKey);
            // A user's own playlist opens as a track list, whose edit mode moves and removes its tracks.
            if (navigationInfo.Datum[tagManager.Playlist.PlaylistType]?.Value == EPlaylistType.User.ToString())
            {
                // This is reached only when the datum's playlist type tag reads exactly "User",
                // the enum name. A datum without that tag gives null and builds the table below.
                var trackList = new TrackListViewModel();
                trackList.Prepare(new TrackListViewModelParams(HandlerKey, fullRouteSegment, navigationInfo.MediaEndpointId, navigationInfo.Datum, true, false));
                return trackList;
            }
            // The table title is worked out from the datum's metadata tags.
            var title = MediaMetadataTitleValueConverter.Convert(navigationInfo.Datum, tagManager);
            var table = new TableViewModel();
            table.Prepare(new BrowseTableViewModelParams(HandlerKey, fullRouteSegment, navigationInfo.MediaEndpointId, title, navigationInfo.Datum));
            return table;
        }

        public override IMvxViewModel? GetViewModelForMoreNavigation(string fullRouteSegment, RouteSegmentDescription segmentDescription, NavigateMoreInformation navigationInfo, PresentationBundleBuilder bundleBuilder)
        {
            // Browse carries the datum and its sorting option, List a tag id, and Search a tag id
            // and a search tab. Any other more type gets null parameters and is passed to the base
            // handler.
            EndpointViewModelParams viewModelParams = navigationInfo.Type switch
            {
                ENavigateMoreType.Browse => new BrowseTableViewModelParams(HandlerKey, fullRouteSegment, navigationInfo.MediaEndpointId, navigationInfo.Title,
                                                                           navigationInfo.Datum, sortingOption: navigationInfo.ContentSortingOption),
                ENavigateMoreType.List => new ListTableViewModelParams(HandlerKey, fullRouteSegment, navigationInfo.MediaEndpointId, navigationInfo.Title, navigationInfo.TagId),
                ENavigateMoreType.Search => new MatchTableViewModelParams(HandlerKey, fullRouteSegment, navigationInfo.MediaEndpointId, navigationInfo.Title,
                                                                          navigationInfo.TagId, navigationInfo.SearchTabId),
                _ => null,
            };
            if (viewModelParams == null)
            {
                return base.GetViewModelForMoreNavigation(fullRouteSegment, segmentDescription, navigationInfo, bundleBuilder);
            }
            bundleBuilder.SetMediaEndpoint(HandlerKey);
            // All three more types share one table view model and differ only in the parameters it
            // is prepared with.
            var table = new TableViewModel();
            table.Prepare(viewModelParams);
            return table;
        }
    }
}
