/*
 * Keeps one component's route in step with Redux state by diffing the old and new segment lists
 * and turning the difference into presenter work on a transaction. Removed segments are closed
 * newest first, using close hints recorded when their view models were shown. Added segments are
 * shown through a sub handler chosen by segment path or media endpoint, with the default handler
 * as fallback, and through a cached action when the state has one. A stack of processed segments
 * is rebuilt into the route that becomes CurrentRoute.
 */
using System.Collections.Generic;
using System.Linq;
using bravarex.Core.Navigation.Store;
using bravarex.Core.Presentation;
using MvvmCross.ViewModels;
using CyreTro.Os.App;
using Redux;

namespace bravarex.Core.Navigation
{
    internal class Router : IRouter
    {
        public Router(string handlerKey, string rootSegement, IStore<AppState> store, INavigationHandler defaultHandler, System.Func<AppState, ComponentNavigationState> navigationStateSelector)
        {
            HandlerKey = handlerKey;
            RootSegment = rootSegement;
            this.store = store;
            this.defaultHandler = defaultHandler;
            this.navigationStateSelector = navigationStateSelector;
            // This goes through the setter, which leaves CurrentRouteSegments as an empty array
            // rather than null, so the first diff treats every segment as added.
            CurrentRoute = null;
            intermediateRouteSegments = new Stack<string>(8);
            handlers = new Dictionary<string, INavigationHandler>();
            closeHints = new Dictionary<string, BravarexPresentationHint>();
        }

        private readonly IStore<AppState> store;
        private readonly INavigationHandler defaultHandler;
        /// <summary>
        /// Segments in the order they were applied, newest on top; enumerating a Stack yields the
        /// top first.
        /// </summary>
        private readonly Stack<string> intermediateRouteSegments;
        private readonly Dictionary<string, INavigationHandler> handlers;
        private readonly Dictionary<string, BravarexPresentationHint> closeHints;
        private readonly System.Func<AppState, ComponentNavigationState> navigationStateSelector;
        private string route;
        public string HandlerKey { get; }
        public string RootSegment { get; }

        protected INavigationHandler DefaultHandler => defaultHandler;
        
        public string CurrentRoute
        {
            get => route;
            private set
            {
                route = value;
                CurrentRouteSegments = RouteHelpers.GetRouteSegments(value);
            }
        }

        private string[] CurrentRouteSegments { get; set; }

        protected internal IReadOnlyDictionary<string, INavigationHandler> SubHandlers => handlers;

        public void HandleNavigation(INavigationTransaction transaction, AppState state)
        {
            var currentNavState = navigationStateSelector.Invoke(state);
            var newRoute = currentNavState.CurrentRoute;

            HandleNavigationChanges(transaction, currentNavState, newRoute);

            // With an empty route, every close hint is expected to have been consumed, meaning
            // every view this router showed has been closed.
            if (string.IsNullOrEmpty(newRoute))
            {
                Do.Assert(closeHints.Count ==0, "Not all view models have been closed in handler: "+HandlerKey);
            }

            // Stack enumeration runs newest first, so Reverse restores the order in which segments
            // were applied; "details" on top of "rooms" builds "rooms/details".
            var computedRoute = RouteHelpers.BuildRoute(intermediateRouteSegments.Reverse());

            Do.Assert(newRoute == computedRoute, $"Processed route segments don't match final route expected. Expected : {computedRoute}, Actual : {newRoute}");

            CurrentRoute = computedRoute;
        }

        /// <summary>
        /// Keyed by BaseSegment; a second handler with the same base segment is ignored, so the
        /// first registration stays.
        /// </summary>
        public void AddHandler(INavigationHandler handler)
        {
            if(!handlers.ContainsKey(handler.BaseSegment))
                handlers.Add(handler.BaseSegment, handler);
        }

        public void RemoveHandler(INavigationHandler handler)
        {
            RemoveHandler(handler.BaseSegment);
        }

        public void RemoveHandler(string handlerSegment)
        {
            if (handlers.ContainsKey(handlerSegment))
            {
                // The last segment of the current route names the active view. When the handler
                // being removed resolves for that segment, a NavigateRoot for this router is
                // dispatched before the handler leaves the dictionary.
                var activeSegment = CurrentRouteSegments?.LastOrDefault() ?? string.Empty;
                var currenHandler = handlers[handlerSegment];
                var activeHandler = GetSubHandlerForSegment(activeSegment);
                if (currenHandler == activeHandler)
                {
                    store.Dispatch(new NavigateRoot(HandlerKey));
                }
                    
                handlers.Remove(handlerSegment);
            }
        }

        /// <summary>
        /// Lookup order is: this router's own key maps to the default handler, then an exact match
        /// on the segment, then the handlerKey argument, then the applied segments from newest to
        /// oldest by path. The walk stops at the first registered path or at this router's key. For
        /// example, with "rooms" and "details?id=3" applied and a handler registered for "details",
        /// an unknown segment "player" resolves to that handler.
        /// </summary>
        protected virtual INavigationHandler GetSubHandlerForSegment(string segment, string handlerKey="")
        {
            if (segment == HandlerKey) return defaultHandler;

            if (handlers.ContainsKey(segment))
                return handlers[segment];

            if (handlers.ContainsKey(handlerKey))
                return handlers[handlerKey];

            foreach (var routeSegment in intermediateRouteSegments)
            {
                var desc = RouteHelpers.DescribeRoute(routeSegment);
                if (handlers.ContainsKey(desc.Path))
                    return handlers[desc.Path];

                if (desc.Path == HandlerKey) return defaultHandler;
            }

            return defaultHandler;
        }

        /// <summary>
        /// Handlers registered by base segment are also looked up by media endpoint id, with the
        /// default handler as fallback.
        /// </summary>
        private INavigationHandler GetSubHandlerForMediaEndpoint(string mediaEndpointId)
        {
            if (handlers.ContainsKey(mediaEndpointId))
                return handlers[mediaEndpointId];

            return defaultHandler;
        }

        /// <summary>
        /// Matching compares the parsed path and query, so "a?x=1&amp;y=2" finds a hint stored
        /// under "a?y=2&amp;x=1". With no match, the pair has an empty key and a null hint.
        /// </summary>
        internal KeyValuePair<string, BravarexPresentationHint> GetCloseHintForFullRouteSegment(string fullRouteSegment, RouteSegmentDescription segmentDescription)
        {
            var result = new KeyValuePair<string, BravarexPresentationHint>(string.Empty, null);

            foreach (var keyValuePair in closeHints)
            {
                var closeHintKeyDesc = RouteHelpers.DescribeRoute(keyValuePair.Key);
                if (closeHintKeyDesc.Equals(segmentDescription))
                {
                    result = keyValuePair;
                    break;
                }
            }

            return result;
        }

        public string GetSourceHandler() => HandlerKey;
        
        #region Transaction Handling

        /// <summary>
        /// The bundle is built once, and its close hint is recorded under the segment before the
        /// show is queued. A segment that is already recorded keeps its first hint.
        /// </summary>
        private void ShowViewModel(INavigationTransaction transaction, IMvxViewModel viewModelToShow, string routeSegment, PresentationBundleBuilder bundleBuilder)
        {
            var presentationBundle = bundleBuilder.Build();
            if(!closeHints.ContainsKey(routeSegment))
                closeHints.Add(routeSegment, presentationBundle.CloseHint);
            transaction.EnqueueShow(viewModelToShow, presentationBundle.PresentationHint);
        }

        private void CloseViews(INavigationTransaction transaction, string[] removedSegments)
        {
            // Removed segments are closed last first, and each one pops one stack entry whatever
            // its value. This relies on the removed segments being the top of the stack, as when a
            // route is cut back at its tail.
            foreach (var closeRoute in removedSegments.Reverse())
            {
                HandleNavigateBack(transaction, closeRoute);
                intermediateRouteSegments.Pop();
            }
        }

        private void HandleRouteNavigation(INavigationTransaction transaction, string routeSegment)
        {
            var segmentDescription = RouteHelpers.DescribeRoute(routeSegment);
            var bundleBuilder = new PresentationBundleBuilder(true, HandlerKey, routeSegment);
            var viewModelToShow = GetSubHandlerForSegment(segmentDescription.Path).GetViewModelForRouteNavigation(routeSegment, segmentDescription, bundleBuilder);
            Do.Assert(viewModelToShow != null, "Unable to construct ViewModel for route segment: "+routeSegment);

            ShowViewModel(transaction, viewModelToShow, routeSegment, bundleBuilder);
        }

        /// <summary>
        /// NavigateMetadata with no special type picks a handler by media endpoint id, and
        /// otherwise by segment path. NavigateMore always picks by media endpoint id. Any other
        /// action type leaves viewModelToShow null.
        /// </summary>
        private void HandleActionNavigation(INavigationTransaction transaction, string routeSegment, NavigationAction action)
        {
            var segmentDescription = RouteHelpers.DescribeRoute(routeSegment);
            var bundleBuilder = new PresentationBundleBuilder(true, HandlerKey, routeSegment);
            IMvxViewModel viewModelToShow = null;
            INavigationHandler targetHandler = null;

            switch (action)
            {
                case NavigateMetadata metadataAction :
                {
                    if (metadataAction.NavigationInfo.SpecialNavigationType == ESpecialNavigationType.None)
                        targetHandler = GetSubHandlerForMediaEndpoint(metadataAction.NavigationInfo.MediaEndpointId);
                    else
                        targetHandler = GetSubHandlerForSegment(segmentDescription.Path);
                    viewModelToShow = targetHandler.GetViewModelForMetadataNavigation(routeSegment, segmentDescription, metadataAction.NavigationInfo, bundleBuilder);
                    break;
                }
                case NavigateMore moreAction:
                {
                    targetHandler = GetSubHandlerForMediaEndpoint(moreAction.NavigationInfo.MediaEndpointId);
                    viewModelToShow = targetHandler.GetViewModelForMoreNavigation(routeSegment, segmentDescription, moreAction.NavigationInfo, bundleBuilder);
                    break;
                }
            }

            Do.Assert(viewModelToShow != null, "Unable to construct ViewModel for route segment: "+routeSegment);

            ShowViewModel(transaction, viewModelToShow, routeSegment, bundleBuilder);
        }

        private void HandleNavigateBack(INavigationTransaction transaction, string fullRouteSegment)
        {
            var segmentDescription = RouteHelpers.DescribeRoute(fullRouteSegment);
            var closeHint = GetCloseHintForFullRouteSegment(fullRouteSegment, segmentDescription);

            if (closeHint.Value != null)
            {
                closeHints.Remove(closeHint.Key);
                transaction.EnqueueClose(closeHint.Value);
            }
        }

        private void HandleNavigationChanges(INavigationTransaction transaction, ComponentNavigationState currentNavState, string newRoute)
        {
            var newRootSegments = RouteHelpers.GetRouteSegments(newRoute);
            // Except works as a set difference, so repeated segments collapse. For example, going
            // from "rooms/details/player" to "rooms/settings" removes details and player and adds
            // settings.
            var removedSegments = CurrentRouteSegments.Except(newRootSegments).ToArray();
            var addedSegments = newRootSegments.Except(CurrentRouteSegments).ToArray();

            if (removedSegments.Any())
            {
                CloseViews(transaction, removedSegments);
            }

            if (addedSegments.Any())
            {
                foreach (var routeToAdd in addedSegments)
                {
                    // A segment with a cached action is shown through that action's payload;
                    // without one, only the segment string is used.
                    currentNavState.ActionCache.TryGetValue(routeToAdd, out var action);

                    if(action == null)
                        HandleRouteNavigation(transaction, routeToAdd);
                    else
                        HandleActionNavigation(transaction, routeToAdd, action);
                    
                    // Each segment is pushed after its view model is queued, so the handler lookup
                    // for a segment sees only the segments before it.
                    intermediateRouteSegments.Push(routeToAdd);
                }
            }
        }
        #endregion
    }
}
