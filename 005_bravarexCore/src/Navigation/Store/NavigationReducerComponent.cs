/*
 * Reduces one section's route, kept as a slash-joined string of segments, together with a cache
 * that maps generated segment names to the actions that opened them. Reduce unpacks multi actions
 * step by step and ignores actions for other handlers, while ReduceOwn applies one action to the
 * segment list. Build joins the list and drops cache entries whose segment is gone.
 * PrepareForStartup either empties the section or keeps its route, optionally trimmed by a
 * caller's delegate.
 */
using meldaTo;
using Redux;

namespace bravarex.Core.Navigation.Store
{
    /// <summary>
    /// Reduces the route of one section: only navigation actions naming its handler key change it.
    /// Segments opened by metadata or "more" actions get a unique name and keep their action in the cache.
    /// </summary>
    internal class NavigationReducerComponent : INavigationReducerComponent
    {
        private const char kSeparator = '/';

        private readonly ILog log;
        private readonly string handlerKey;
        private readonly bool resetOnStartup;

        public NavigationReducerComponent(ILog log, string handlerKey, bool resetOnStartup = false)
        {
            this.log = log;
            this.handlerKey = handlerKey;
            this.resetOnStartup = resetOnStartup;
        }

        public ComponentNavigationState PrepareForStartup(ComponentNavigationState previousState,
            global::Core.Common.Redux.PrepareForStartup startupAction,
            PrepareForStartupDelegete additionalReduction = null)
        {
            // A null previous state also yields Empty, even when the section is not reset.
            if (resetOnStartup || previousState == null)
            {
                return ComponentNavigationState.Empty;
            }
            var route = previousState.CurrentRoute ?? string.Empty;
            var cache = new Dictionary<string, NavigationAction>(previousState.ActionCache ?? new Dictionary<string, NavigationAction>());
            // The delegate gets the route and a list to fill with the segments it dropped; it is
            // skipped for an empty route.
            if (additionalReduction != null && route.Length > 0)
            {
                var removed = new List<string>();
                route = additionalReduction(route, removed);
                foreach (var segment in removed)
                {
                    cache.Remove(segment);
                }
            }
            return Build(Segments(route), cache);
        }

        public ComponentNavigationState Reduce(ComponentNavigationState previousState, IAction action)
        {
            switch (action)
            {
                case NavigateMultiAction multi:
                    var state = previousState;
                    foreach (var step in multi.Actions)
                    {
                        // Each step sees the result of the one before, and steps naming other
                        // handlers leave this section unchanged; nested multi actions are unpacked
                        // by the same recursion.
                        state = Reduce(state, step);
                    }
                    return state;
                case NavigationAction navigationAction when navigationAction.Handler == handlerKey:
                    return ReduceOwn(previousState ?? ComponentNavigationState.Empty, navigationAction);
                default:
                    return previousState;
            }
        }

        private ComponentNavigationState ReduceOwn(ComponentNavigationState state, NavigationAction action)
        {
            var segments = Segments(state.CurrentRoute);
            var cache = new Dictionary<string, NavigationAction>(state.ActionCache ?? new Dictionary<string, NavigationAction>());
            switch (action)
            {
                case NavigateTo a:
                    return Build(Segments(a.NewRoute), cache);
                case NavigateInto a:
                    segments.Add(a.RouteSegment);
                    return Build(segments, cache);
                case NavigateMetadata or NavigateMore:
                    // The generated name is the action type followed by 32 hex digits, so two
                    // identical actions still get distinct segments.
                    var segment = $"{action.ActionType}-{Guid.NewGuid():N}";
                    segments.Add(segment);
                    cache[segment] = action;
                    return Build(segments, cache);
                case NavigateBack a:
                    // Example: for route a/b/c, going back from b keeps only a; if a segment name
                    // repeats, the first match counts.
                    var index = segments.IndexOf(a.VmSegment);
                    if (index < 0)
                    {
                        log.Write($"{handlerKey}: segment {a.VmSegment} to go back from is not in the route");
                        // For an unknown segment the same state instance is returned, so the
                        // reducer sees no change.
                        return state;
                    }
                    return Build(segments.Take(index).ToList(), cache);
                case NavigateRoot:
                    return ComponentNavigationState.Empty;
                case NavigateClearOpenActions:
                    // The open actions start at the first action page; without one the top page is closed.
                    var first = segments.FindIndex(s => cache.TryGetValue(s, out var cached) && cached is NavigateMetadata m &&
                                                        m.NavigationInfo.SpecialNavigationType.HasFlag(ESpecialNavigationType.Actions));
                    // Example: route a/b/X/c, where X was opened by a NavigateMetadata with the
                    // Actions flag, becomes a/b. Route a/b/c with no such page also becomes a/b,
                    // and an empty route stays empty.
                    var keep = first >= 0 ? first : Math.Max(0, segments.Count - 1);
                    return Build(segments.Take(keep).ToList(), cache);
                default:
                    return state;
            }
        }

        private static List<string> Segments(string route) => RouteHelpers.GetRouteSegments(route).ToList();

        /// <summary>
        /// The cache keeps only the actions of segments still in the route.
        /// </summary>
        private static ComponentNavigationState Build(List<string> segments, Dictionary<string, NavigationAction> cache)
        {
            // Pruning here keeps the cache from growing, since ReduceOwn only adds entries.
            var kept = cache.Where(p => segments.Contains(p.Key)).ToDictionary(p => p.Key, p => p.Value);
            return new ComponentNavigationState(string.Join(kSeparator, segments), kept);
        }
    }
}
