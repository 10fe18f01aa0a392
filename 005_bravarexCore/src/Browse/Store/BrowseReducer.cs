/*
 * Reduces browse state in a Redux style: Reduce picks a static handler by the action's type, and
 * each handler builds a new BrowseState from copies of the previous collections instead of
 * changing them. After the handler runs, Reduce passes the navigation and radio-preset substates
 * to their own reducers, unless startup or an app update already set navigation, and rebuilds the
 * state around their results. Startup resets discovery: surviving endpoints return to Searching,
 * the available set is emptied and streaming-service logins are cleared. Later MediaEndpointAdd
 * and BrowseDiscoveryModeratorFired actions settle each endpoint as Available or Undiscovered.
 * Whenever a handler or the preset reducer returns a different instance, the configured, hidden,
 * cached, navigation and blacklist data are copied into fallbackSettings.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Common.Redux;
using Redux;
using bravarex.Core.Browse.RadioPresets.Store;
using bravarex.Core.Common.ViewModels.ContentSorting;
using bravarex.Core.Navigation.Store;
using IAction = Redux.IAction;
using PrepareForStartup = Core.Common.Redux.PrepareForStartup;

namespace bravarex.Core.Browse.Store
{
    /// <summary>
    /// Holds two sub-reducers and a settings sink that Reduce uses on every call; all the handlers
    /// are static and get the preset reducer passed in when they need it.
    /// </summary>
    class BrowseReducer
    {
        /// <summary>
        /// Only written, in UpdateSettings, and never read here; it receives the configured and
        /// hidden lists, a filtered cache, the navigation state and the blacklist.
        /// </summary>
        IBrowseSettings                     fallbackSettings;
        /// <summary>
        /// Shared by Reduce and by the AppUpdated and MediaEndpointAdd handlers, which call it
        /// directly with a RadioPresetsConfigure action to set up presets as soon as "radio"
        /// becomes configured.
        /// </summary>
        RadioPresetReducer                  radioPresetReducer;
        /// <summary>
        /// Reduces the NavigationState substate for every action except PrepareForStartup and
        /// AppUpdated, and prepares navigation routes at startup.
        /// </summary>
        INavigationReducerComponent         navigationReducer;

        /// <summary>
        /// The log is used only to build the navigation component, which is created under the name
        /// "Browse".
        /// </summary>
        public BrowseReducer(meldaTo.ILog log, IBrowseSettings fallbackSettings)
        {
            this.fallbackSettings       = fallbackSettings;
            radioPresetReducer          = new RadioPresetReducer();
            navigationReducer           = new NavigationReducerComponent(log, "Browse");
        }

        /// <summary>
        /// Returns a new state for every action, even an unhandled one, because the final
        /// BrowseState is always rebuilt at the end. Example: for a BrowseSetSearching action,
        /// SetBrowseSearching returns a new instance, so updateSettings is true and the settings
        /// are written even if IsSearching did not change. For an unknown action the handler chain
        /// is skipped, but the navigation and preset reducers still see the action.
        /// </summary>
        public BrowseState Reduce(BrowseState state, IAction action)
        {
            // Starting from the input instance lets the reference check below tell whether any
            // handler ran.
            BrowseState             newState = state;
            // Left null unless the startup or app-update branch sets it; null means
            // navigationReducer decides further down.
            ComponentNavigationState newNavigationState = null;

            // The type checks run in order and the first match wins, so each action reaches at
            // most one handler.
            if (action is PrepareForStartup)
            {
                PrepareForStartup prepareForStartupAction = (PrepareForStartup)action;
                newState = PrepareForStartup(state, prepareForStartupAction);
                // Receives the already prepared startup state, so route pruning checks routes
                // against the startup cache rather than the saved one.
                newNavigationState = PreapreNavigationStateForStartup(newState, prepareForStartupAction);
            }
            else if (action is AppUpdated)
            {
                newState = AppUpdated(state, radioPresetReducer);
                // An app update clears navigation entirely and bypasses navigationReducer for this
                // action.
                newNavigationState = ComponentNavigationState.Empty;
            }
            else if (action is MediaEndpointAdd)
                newState = MediaEndpointAdd(state, (MediaEndpointAdd)action, radioPresetReducer);
            else if (action is MediaEndpointRemove)
                newState = MediaEndpointRemove(state, (MediaEndpointRemove)action);
            else if (action is ConfiguredMediaEndpointAdd)
                newState = ConfiguredMediaEndpointAdd(state, (ConfiguredMediaEndpointAdd)action);
            else if (action is ConfiguredMediaEndpointRemove)
                newState = ConfiguredMediaEndpointRemove(state, (ConfiguredMediaEndpointRemove)action);
            else if (action is RadioPresetsConfigure)
                newState = ConfiguredRadioPresetsAdd(state, (RadioPresetsConfigure)action);
            else if (action is RadioPresetsUnconfigure)
                newState = ConfiguredRadioPresetsRemove(state, (RadioPresetsUnconfigure)action);
            else if (action is BrowseDiscoveryModeratorFired)
                newState = BrowseDiscoveryModeratorFired(state, (BrowseDiscoveryModeratorFired)action);
            else if (action is SetStreamingServiceStatus)
                newState = SetStreamingServiceStatus(state, (SetStreamingServiceStatus)action);
            else if (action is BrowseSetSearching)
                newState = SetBrowseSearching(state, (BrowseSetSearching)action);
            else if (action is BrowseAddBlacklistedEndpoint)
                newState = AddBlacklistedDevice(state, (BrowseAddBlacklistedEndpoint)action);
            else if (action is BrowseRemoveBlacklistedEndpoint)
                newState = RemoveBlacklistedDevice(state, (BrowseRemoveBlacklistedEndpoint)action);
            else if (action is BrowseSetLayoutPreference)
                newState = SetLayoutPreference(state, (BrowseSetLayoutPreference)action);
            else if (action is BrowseRemoveLayoutPreference)
                newState = RemoveLayoutPreference(state, (BrowseRemoveLayoutPreference)action);
            else if (action is SetSortingPreference)
                newState = SetContentSortingPreference(state, (SetSortingPreference)action);

            // This is a reference comparison: every handler returns a fresh instance, so any
            // handled action counts as a change, whether or not a value differs.
            bool updateSettings = (newState != state);

            // For all other actions, navigation is reduced from the handler's output state with
            // the same action.
            newNavigationState = newNavigationState ?? navigationReducer.Reduce(newState.NavigationState, action);

            // A null presets substate is replaced by an empty one (false, null, null) before
            // reduction. The preset reducer sees every action, including RadioPresetsConfigure and
            // RadioPresetsUnconfigure, which the handlers above only reflect in the configured and
            // hidden lists.
            RadioPresetsState radioPresetsState = radioPresetReducer.Reduce(newState.RadioPresetsState ?? new RadioPresetsState(false, null, null), action);
            // This is a reference comparison against the stored value, which may be null, not
            // against the substitute created on the line above.
            bool radioPresetsUpdated = radioPresetsState != newState.RadioPresetsState;

            // After an app update, a RadioPresetsConfigure is applied to the result of the general
            // preset reduction whenever "radio" is not hidden. This uses the HiddenMediaEndpoints
            // list from the AppUpdated handler's output.
            if (action is AppUpdated)
            {
                if (newState.HiddenMediaEndpoints.Contains("radio") == false)
                    radioPresetsState = radioPresetReducer.Reduce(radioPresetsState, new RadioPresetsConfigure());
            }

            // Rebuilt so that the navigation and preset substates come from the sub-reducers;
            // every other field is carried over from the handler's output.
            newState = new BrowseState(
                newState.IsSearching,
                newState.MediaEndpointCache,
                newState.AvailableMediaEndpoints,
                newState.UnavailableMediaEndpoints,
                newState.HiddenMediaEndpoints,
                newState.ConfiguredMediaEndpoints,
                newState.StreamingServiceState,
                radioPresetsState,
                newState.BlacklistedEndpoints,
                newNavigationState,
                newState.BrowseLayoutPreferences,
                newState.SortingPreferences
            );
            
            // Settings are written back when the preset reducer returned a different instance or
            // when a handler above returned a new state.
            if (radioPresetsUpdated || updateSettings)
                UpdateSettings(newState);

            return newState;
        }

        /// <summary>
        /// Builds the first state after launch from the saved one. It sets IsSearching to true and
        /// builds a cache containing only entries that are reset to Searching. The available set is
        /// emptied, and each previously known id that is still cached goes to unavailable.
        /// Streaming-service logins are cleared, the configured list is filtered and the blacklist
        /// is re-checked. Navigation is passed through as saved, and Reduce replaces it afterwards.
        /// </summary>
        static BrowseState PrepareForStartup(BrowseState previousState, PrepareForStartup action)
        {
            Dictionary<string, MediaEndpointState>                  cache                   = GetEndpointCacheForStartup(previousState.MediaEndpointCache, previousState.ConfiguredMediaEndpoints);
            HashSet<string>                                         available               = new HashSet<string>();
            // Example: saved available {a}, saved unavailable {b}, startup cache {a}; the result
            // is unavailable {a} and available empty, so every cached endpoint starts unavailable
            // until it is discovered again.
            HashSet<string>                                         unavailable             = new HashSet<string>(previousState.UnavailableMediaEndpoints.Concat(previousState.AvailableMediaEndpoints).Where(id => cache.ContainsKey(id)));
            // Each known streaming service keeps its entry, but its status resets to Unknown.
            // Username and status message are dropped, so login status has to be reported again
            // after startup.
            Dictionary<string, StreamingServiceState>               streamingServiceState   = previousState.StreamingServiceState == null ? new Dictionary<string, StreamingServiceState>() : previousState.StreamingServiceState.Select(v => 
                {
                    string id = v.Key;
                    StreamingServiceState state = v.Value;

                    StreamingServiceState newState = new StreamingServiceState(StreamingService.EStreamingServiceState.Unknown, null, null, state.PreferredLoginMethod);

                    return new KeyValuePair<string, StreamingServiceState>(id, newState);
                }).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            // "radio" and global::bravarex.Core.Browse.CloudPlaylist.MediaEndpointCloudPlaylist.kCloudPlaylistsId stay configured even with no cache entry. Any other
            // configured id is kept only if its cached state or its streaming-service entry
            // survived. For example, a configured device has no cache entry after startup, so it
            // drops out of this list.
            List<string>                                            configured              = previousState.ConfiguredMediaEndpoints.Where(endpointId => 
                {
                    if (endpointId == "radio" || endpointId == global::bravarex.Core.Browse.CloudPlaylist.MediaEndpointCloudPlaylist.kCloudPlaylistsId)
                        return true;
                    else
                        return cache.ContainsKey(endpointId) || streamingServiceState.ContainsKey(endpointId);
                }
            ).ToList();
            // A null saved presets substate becomes an empty one, so later reducers never receive
            // null from startup.
            RadioPresetsState                                       radioPresetsState       = previousState.RadioPresetsState ?? new RadioPresetsState(false, null, null);
            HashSet<string>                                         blacklistedEndpoints    = new HashSet<string>();
            // A null saved blacklist is read as empty.
            IEnumerable<string>                                     previousBlacklisted     = previousState.BlacklistedEndpoints ?? new string[0];
            List<string>                                            hidden;

            // When no hidden list was saved, it is derived from the saved cache, not the startup
            // cache: every saved key missing from the filtered configured list is treated as
            // hidden.
            if (previousState.HiddenMediaEndpoints == null)
            {
                List<string>                                        missingHidden           = new List<string>();
                foreach (string id in previousState.MediaEndpointCache.Keys)
                {
                    if (configured.Contains(id) == false)
                        missingHidden.Add(id);
                }
                hidden = missingHidden;
            }
            else
            {
                // A saved hidden list is copied as is, without filtering against the cache.
                hidden = new List<string>(previousState.HiddenMediaEndpoints);
            }

            // GetEndpointCacheForStartup leaves out every Device entry, so any blacklisted id
            // found in the startup cache has another subtype and is dropped. Ids that are not in
            // the startup cache are kept.
            foreach (string blacklisted in previousBlacklisted)
            {
                bool    shouldWhitelist     = true; // preserve blacklisting by default, we might not know if its a device yet if discovery hasn't happened yet

                if (cache.ContainsKey(blacklisted))
                {
                    shouldWhitelist = (cache[blacklisted].SubType == EMediaEndpointSubType.Device);
                }
                
                if (shouldWhitelist)
                    blacklistedEndpoints.Add(blacklisted);
            }

            // A null saved sorting map becomes an empty dictionary, which
            // SetContentSortingPreference depends on when it copies the map.
            IDictionary<string, EContentSortingOption>              headerState     = previousState.SortingPreferences ?? new Dictionary<string, EContentSortingOption>();

            // Every "InsertSourceRow" entry is removed from both lists after filtering, so that id
            // never survives a startup.
            configured.RemoveAll(x => { return x == "InsertSourceRow"; });
            hidden.RemoveAll(x => { return x == "InsertSourceRow"; });

            // The first argument sets IsSearching to true; available is the empty set built above.
            BrowseState state = new BrowseState(
                true,
                cache,
                available,
                unavailable,
                hidden,
                configured,
                streamingServiceState,
                radioPresetsState,
                blacklistedEndpoints,
                previousState.NavigationState,
                previousState.BrowseLayoutPreferences,
                headerState
                );

            return state;
        }

        /// <summary>
        /// Passes a callback to navigationReducer.PrepareForStartup. For each route, the callback
        /// adds the components to drop to routesToRemove and returns the route to keep. Example:
        /// with "abc" cached, "abc/streamingservicelogin1" adds "streamingservicelogin1" and
        /// returns "abc". With "zzz" not cached, "zzz/p" adds "zzz" and "p" and returns an empty
        /// string. Other routes are returned unchanged.
        /// </summary>
        ComponentNavigationState PreapreNavigationStateForStartup(BrowseState newState, PrepareForStartup startupAction)
        {
            // The callback captures the startup state, so only ids kept by
            // GetEndpointCacheForStartup count as known roots; a route starting at a device id,
            // for example, is removed entirely.
            ComponentNavigationState navigationStateForStartup = navigationReducer.PrepareForStartup(newState.NavigationState, startupAction, delegate (string route, ICollection<string> routesToRemove)
            {
                // decompose the route into its hierarchichal components
                string[]    hierarchy       = route.Split('/');
                // if we don't have a cached endpoint state for the top level endpoint, something has gone wrong!
                // remove the entire route
                if (newState.MediaEndpointCache.ContainsKey(hierarchy[0]) == false)
                {
                    for (int routeIdx = 0; routeIdx < hierarchy.Length; ++routeIdx)
                        routesToRemove.Add(hierarchy[routeIdx]);

                    return string.Empty;
                }
                else
                {
                    // if we end on a streaming service log in page (must be last component)
                    // remove it
                    if (hierarchy.Length > 0 && hierarchy.Last().StartsWith("streamingservicelogin"))
                    {
                        routesToRemove.Add(hierarchy.Last());

                        // Drops only the last component, so "a/b/streamingservicelogin" becomes
                        // "a/b".
                        return string.Join("/", hierarchy.Take(hierarchy.Length - 1));
                    }
                }
                // unchanged
                return route;
            });

            return navigationStateForStartup;
        }

        /// <summary>
        /// Adds every id in Constants.kStreamingServiceIds, then "radio", then the cloud playlists
        /// id to the configured list, skipping any that are hidden or already present. Example:
        /// with hidden ["radio"] and an empty configured list, the streaming ids and the cloud
        /// playlists id are added, radio is not, and presets are left untouched. Searching is
        /// turned off and navigation is emptied. HiddenMediaEndpoints must be non-null.
        /// </summary>
        static BrowseState AppUpdated(BrowseState state, RadioPresetReducer radioReducer)
        {
            List<string> configured = new List<string>(state.ConfiguredMediaEndpoints);

            foreach (string id in Constants.kStreamingServiceIds)
            {
                if ((state.HiddenMediaEndpoints.Contains(id) == false) && (configured.Contains(id) == false))
                {
                    configured.Add(id);
                }
            }
            RadioPresetsState radioPresetsState = state.RadioPresetsState;

            if ((state.HiddenMediaEndpoints.Contains("radio") == false) && (configured.Contains("radio") == false))
            {
                configured.Add("radio");
                // Presets are configured here only when "radio" is newly added; Reduce applies a
                // further configure afterwards whenever radio is not hidden.
                radioPresetsState = radioReducer.Reduce(state.RadioPresetsState, new RadioPresetsConfigure());
            }
            if ((state.HiddenMediaEndpoints.Contains(global::bravarex.Core.Browse.CloudPlaylist.MediaEndpointCloudPlaylist.kCloudPlaylistsId) == false) && (configured.Contains(global::bravarex.Core.Browse.CloudPlaylist.MediaEndpointCloudPlaylist.kCloudPlaylistsId) == false))
            {
                configured.Add(global::bravarex.Core.Browse.CloudPlaylist.MediaEndpointCloudPlaylist.kCloudPlaylistsId);
            }
            // Distinct also removes duplicates that were already in the stored list, and keeps the
            // first occurrence of each id in order.
            configured = configured.Distinct().ToList();
            return new BrowseState(
                false,
                state.MediaEndpointCache,
                state.AvailableMediaEndpoints,
                state.UnavailableMediaEndpoints,
                state.HiddenMediaEndpoints,
                configured,
                state.StreamingServiceState,
                radioPresetsState,
                state.BlacklistedEndpoints,
                ComponentNavigationState.Empty,
                state.BrowseLayoutPreferences,
                state.SortingPreferences
            );
        }

        /// <summary>
        /// Records a discovered endpoint as Available, replacing any cached entry, and moves its id
        /// from unavailable to available. Only an id seen for the first time that is not hidden is
        /// also configured. Example: a new device "d1" that is not hidden ends up cached, available
        /// and configured, unless it is blacklisted. A cached but unconfigured id that is
        /// discovered again stays unconfigured.
        /// </summary>
        static BrowseState MediaEndpointAdd(BrowseState state, MediaEndpointAdd action, RadioPresetReducer radioReducer) {

            MediaEndpointState newState = new MediaEndpointState(
                                                action.MediaEndpointId,
                                                action.Name,
                                                action.MediaEndpointType,
                                                action.MediaEndpointSubType,
                                                EMediaEndpointDiscoveryState.Available,
                                                action.Artwork,
                                                action.SupportsList,
                                                action.SupportsSearch,
                                                action.SupportsTabs
                                                );

            Dictionary<string, MediaEndpointState>  cache       = new Dictionary<string, MediaEndpointState>(state.MediaEndpointCache);
            // Both flags must be read before the cache entry is overwritten on the next lines;
            // otherwise wasNew would always be false.
            bool                                    wasNew      = (cache.ContainsKey(action.MediaEndpointId) == false);
            bool                                    wasHidden   = state.HiddenMediaEndpoints.Contains(action.MediaEndpointId);

            cache[action.MediaEndpointId] = newState;

            HashSet<string>                 available   = new HashSet<string>(state.AvailableMediaEndpoints);

            available.Add(action.MediaEndpointId);

            HashSet<string>                 unavailable = new HashSet<string>(state.UnavailableMediaEndpoints);

            unavailable.Remove(action.MediaEndpointId);

            BrowseState returnState = new BrowseState(
                                            state.IsSearching,
                                            cache,
                                            available,
                                            unavailable,
                                            state.HiddenMediaEndpoints,
                                            state.ConfiguredMediaEndpoints,
                                            state.StreamingServiceState,
                                            state.RadioPresetsState,
                                            state.BlacklistedEndpoints,
                                            state.NavigationState,
                                            state.BrowseLayoutPreferences,
                                            state.SortingPreferences
                                            );
            
            if (wasNew && (wasHidden == false)) // if this wasn't previously in the cache and isn't hidden, configure it
            {
                // ConfiguredMediaEndpointAdd leaves blacklisted ids unconfigured, but the radio
                // branch below still runs for "radio" either way.
                returnState = ConfiguredMediaEndpointAdd(returnState, new ConfiguredMediaEndpointAdd(action.MediaEndpointId));
                
                if (action.MediaEndpointId == "radio")
                {
                    RadioPresetsState   newRadioPresetsState = radioReducer.Reduce(returnState.RadioPresetsState, new RadioPresetsConfigure());
                    returnState = new BrowseState(
                        returnState.IsSearching,
                        returnState.MediaEndpointCache,
                        returnState.AvailableMediaEndpoints,
                        returnState.UnavailableMediaEndpoints,
                        returnState.HiddenMediaEndpoints,
                        returnState.ConfiguredMediaEndpoints,
                        returnState.StreamingServiceState,
                        newRadioPresetsState,
                        returnState.BlacklistedEndpoints,
                        returnState.NavigationState,
                        returnState.BrowseLayoutPreferences,
                        returnState.SortingPreferences
                        );
                }
            }
            return returnState;
        }

        /// <summary>
        /// A configured id stays in the cache, marked Undiscovered with its other fields kept, and
        /// is added to unavailable. An unconfigured id is dropped from the cache. The id always
        /// leaves the available set, while the configured and hidden lists are unchanged. A
        /// configured id must have a cache entry, because the dictionary indexer throws
        /// KeyNotFoundException otherwise.
        /// </summary>
        static BrowseState MediaEndpointRemove(BrowseState state, MediaEndpointRemove action) {

            Dictionary<string, MediaEndpointState>   cache           = new Dictionary<string, MediaEndpointState>(state.MediaEndpointCache);
            bool wasConfigured = state.ConfiguredMediaEndpoints.Contains(action.MediaEndpointId);

            if (wasConfigured) 
            {
                MediaEndpointState   discoveredState = cache[action.MediaEndpointId];
                cache[action.MediaEndpointId] = new MediaEndpointState(action.MediaEndpointId, discoveredState.Name, discoveredState.Type, discoveredState.SubType, EMediaEndpointDiscoveryState.Undiscovered, discoveredState.Artwork, discoveredState.SupportsList, discoveredState.SupportsSearch, discoveredState.SupportsTabs);

            } else {
                cache.Remove(action.MediaEndpointId);
            }

            HashSet<string>                 available        = new HashSet<string>(state.AvailableMediaEndpoints);
            available.Remove(action.MediaEndpointId);

            HashSet<string>                 unavailable      = new HashSet<string>(state.UnavailableMediaEndpoints);
            if (wasConfigured) { unavailable.Add(action.MediaEndpointId); }

            return new BrowseState(
                state.IsSearching,
                cache,
                available,
                unavailable,
                state.HiddenMediaEndpoints,
                state.ConfiguredMediaEndpoints,
                state.StreamingServiceState,
                state.RadioPresetsState,
                state.BlacklistedEndpoints,
                state.NavigationState,
                state.BrowseLayoutPreferences,
                state.SortingPreferences
                );
        }

        /// <summary>
        /// Configures an id and removes it from hidden, but only if it is neither blacklisted nor
        /// already configured; otherwise it returns an unchanged copy. List.Remove removes only the
        /// first matching hidden entry.
        /// </summary>
        static BrowseState ConfiguredMediaEndpointAdd(BrowseState state, ConfiguredMediaEndpointAdd action) {

            List<string>    hidden      = new List<string>(state.HiddenMediaEndpoints);
            List<string>    configured  = new List<string>(state.ConfiguredMediaEndpoints);

            if ((state.BlacklistedEndpoints.Contains(action.MediaEndpointId) == false) && (configured.Contains(action.MediaEndpointId) == false))
            {
                configured.Add(action.MediaEndpointId);
                hidden.Remove(action.MediaEndpointId);
            }
            
            return new BrowseState(
                state.IsSearching,
                state.MediaEndpointCache,
                state.AvailableMediaEndpoints,
                state.UnavailableMediaEndpoints,
                hidden,
                configured,
                state.StreamingServiceState,
                state.RadioPresetsState,
                state.BlacklistedEndpoints,
                state.NavigationState,
                state.BrowseLayoutPreferences,
                state.SortingPreferences
                );
        }

        /// <summary>
        /// Hides the id and removes every copy of it from the configured list. If the id is cached
        /// and still Searching or Undiscovered, it is also dropped from the cache and the available
        /// set. An endpoint that is currently Available stays cached, so it shows up again if
        /// configured later.
        /// </summary>
        static BrowseState ConfiguredMediaEndpointRemove(BrowseState state, ConfiguredMediaEndpointRemove action) {

            List<string>    hidden      = new List<string>(state.HiddenMediaEndpoints);
            List<string>    configured  = new List<string>(state.ConfiguredMediaEndpoints);
            
            // The add is unconditional, so removing the same id twice lists it twice in hidden.
            hidden.Add(action.MediaEndpointId);

            configured.RemoveAll(x => { return x == action.MediaEndpointId; });

            BrowseState     returnState = new BrowseState(
                state.IsSearching,
                state.MediaEndpointCache,
                state.AvailableMediaEndpoints,
                state.UnavailableMediaEndpoints,
                hidden,
                configured,
                state.StreamingServiceState,
                state.RadioPresetsState,
                state.BlacklistedEndpoints,
                state.NavigationState,
                state.BrowseLayoutPreferences,
                state.SortingPreferences
                );

            // This must come after the configured list is updated. MediaEndpointRemove then sees
            // the id as unconfigured and drops the cache entry; run earlier, it would mark the
            // entry Undiscovered, keep it and add the id to unavailable.
            if (returnState.MediaEndpointCache.TryGetValue(action.MediaEndpointId, out MediaEndpointState endpointState))
            {
                if (endpointState.DiscoveryState == EMediaEndpointDiscoveryState.Searching || endpointState.DiscoveryState == EMediaEndpointDiscoveryState.Undiscovered)
                {
                    returnState = MediaEndpointRemove(returnState, new MediaEndpointRemove(action.MediaEndpointId));
                }
            }

            return returnState;
        }

        /// <summary>
        /// This is the radio version of ConfiguredMediaEndpointAdd, without the blacklist check.
        /// The presets substate is not touched here, because Reduce passes the same
        /// RadioPresetsConfigure action to radioPresetReducer.
        /// </summary>
        static BrowseState ConfiguredRadioPresetsAdd(BrowseState state, RadioPresetsConfigure action)
        {
            List<string>    hidden      = new List<string>(state.HiddenMediaEndpoints);
            List<string>    configured  = new List<string>(state.ConfiguredMediaEndpoints);

            if (configured.Contains("radio") == false)
            {
                hidden.Remove("radio");
                configured.Add("radio");
            }

            BrowseState returnState = new BrowseState(
                state.IsSearching,
                state.MediaEndpointCache,
                state.AvailableMediaEndpoints,
                state.UnavailableMediaEndpoints,
                hidden,
                configured,
                state.StreamingServiceState,
                state.RadioPresetsState,
                state.BlacklistedEndpoints,
                state.NavigationState,
                state.BrowseLayoutPreferences,
                state.SortingPreferences
                );
            
            return returnState;
        }

        /// <summary>
        /// Hides "radio" and removes it from the configured list; the cache and the presets
        /// substate are left to other code. List.Remove takes out only the first "radio" entry,
        /// unlike the RemoveAll used for other endpoints.
        /// </summary>
        static BrowseState ConfiguredRadioPresetsRemove(BrowseState state, RadioPresetsUnconfigure action)
        {
            List<string>    hidden      = new List<string>(state.HiddenMediaEndpoints);
            List<string>    configured  = new List<string>(state.ConfiguredMediaEndpoints);
            
            hidden.Add("radio");

            configured.Remove("radio");

            BrowseState returnState = new BrowseState(
                state.IsSearching,
                state.MediaEndpointCache,
                state.AvailableMediaEndpoints,
                state.UnavailableMediaEndpoints,
                hidden,
                configured,
                state.StreamingServiceState,
                state.RadioPresetsState,
                state.BlacklistedEndpoints,
                state.NavigationState,
                state.BrowseLayoutPreferences,
                state.SortingPreferences
                );
            
                
            return returnState;
        }

        /// <summary>
        /// Ends a discovery round by turning off searching and changing every Searching cache entry
        /// to Undiscovered; all other entries and the available and unavailable sets are unchanged.
        /// Example: after startup every cached entry is Searching, so any that no MediaEndpointAdd
        /// refreshed to Available end up Undiscovered.
        /// </summary>
        static BrowseState BrowseDiscoveryModeratorFired(BrowseState state, BrowseDiscoveryModeratorFired action)
        {
            Dictionary<string, MediaEndpointState>  cache = new Dictionary<string, MediaEndpointState>(state.MediaEndpointCache.Select(v => 
            {
                string              endpointId = v.Key;
                MediaEndpointState  endpointState = v.Value;

                MediaEndpointState  newState = new MediaEndpointState(
                    endpointState.MediaEndpointId,
                    endpointState.Name,
                    endpointState.Type,
                    endpointState.SubType,
                    endpointState.DiscoveryState == EMediaEndpointDiscoveryState.Searching ? EMediaEndpointDiscoveryState.Undiscovered : endpointState.DiscoveryState,
                    endpointState.Artwork,
                    endpointState.SupportsList,
                    endpointState.SupportsSearch,
                    endpointState.SupportsTabs
                );

                return new KeyValuePair<string, MediaEndpointState>(v.Key, newState);
            }).ToDictionary(v => v.Key, v => v.Value));

            return new BrowseState(
                false,
                cache,
                state.AvailableMediaEndpoints,
                state.UnavailableMediaEndpoints,
                state.HiddenMediaEndpoints,
                state.ConfiguredMediaEndpoints,
                state.StreamingServiceState,
                state.RadioPresetsState,
                state.BlacklistedEndpoints,
                state.NavigationState,
                state.BrowseLayoutPreferences,
                state.SortingPreferences
            );
        }

        /// <summary>
        /// Copies the service map, starting from empty if it is null, and replaces the entry for
        /// ServiceId with the reported status, username, message and login method.
        /// PrepareForStartup later keeps only the login method.
        /// </summary>
        static BrowseState SetStreamingServiceStatus(BrowseState state, SetStreamingServiceStatus action) 
        {
            StreamingServiceState   serviceState    = new StreamingServiceState(action.ServiceState, action.Username, action.StatusMessage, action.PreferredLoginMethod);
            Dictionary<string, StreamingServiceState>   stateCache = state.StreamingServiceState == null ? new Dictionary<string, StreamingServiceState>() :
                                                                                                            state.StreamingServiceState.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            stateCache[action.ServiceId] = serviceState;

            BrowseState newState    = new BrowseState(
                state.IsSearching,
                state.MediaEndpointCache,
                state.AvailableMediaEndpoints,
                state.UnavailableMediaEndpoints,
                state.HiddenMediaEndpoints,
                state.ConfiguredMediaEndpoints,
                stateCache,
                state.RadioPresetsState,
                state.BlacklistedEndpoints,
                state.NavigationState,
                state.BrowseLayoutPreferences,
                state.SortingPreferences
                );
            return newState;
        }

        /// <summary>
        /// Changes only IsSearching; every collection is shared with the previous state.
        /// </summary>
        static BrowseState SetBrowseSearching(BrowseState state, BrowseSetSearching action)
        {
            BrowseState newState = new BrowseState(
                                        action.IsSearching,
                                        state.MediaEndpointCache,
                                        state.AvailableMediaEndpoints,
                                        state.UnavailableMediaEndpoints,
                                        state.HiddenMediaEndpoints,
                                        state.ConfiguredMediaEndpoints,
                                        state.StreamingServiceState,
                                        state.RadioPresetsState,
                                        state.BlacklistedEndpoints,
                                        state.NavigationState,
                                        state.BrowseLayoutPreferences,
                                        state.SortingPreferences
                                        );

            return newState;
        }

        /// <summary>
        /// Blacklists an id only if it is cached with the Device subtype; unknown ids and other
        /// subtypes leave the set unchanged. The configured and hidden lists are not touched, but
        /// ConfiguredMediaEndpointAdd then refuses the id. Example: a cached device "d1" is added,
        /// while an uncached "x" is ignored.
        /// </summary>
        static BrowseState AddBlacklistedDevice(BrowseState state, BrowseAddBlacklistedEndpoint action) 
        {
            HashSet<string>     blacklistedEndpoints = new HashSet<string>(state.BlacklistedEndpoints);

            bool    shouldBlacklist = true;
            
            if (state.MediaEndpointCache.ContainsKey(action.EndpointId))
            {
                shouldBlacklist = (state.MediaEndpointCache[action.EndpointId].SubType == EMediaEndpointSubType.Device);
            }
            else
            {
                shouldBlacklist = false;
            }
            
            if (shouldBlacklist)
                blacklistedEndpoints.Add(action.EndpointId);

            BrowseState newState    = new BrowseState(
                state.IsSearching,
                state.MediaEndpointCache,
                state.AvailableMediaEndpoints,
                state.UnavailableMediaEndpoints,
                state.HiddenMediaEndpoints,
                state.ConfiguredMediaEndpoints,
                state.StreamingServiceState,
                state.RadioPresetsState,
                blacklistedEndpoints,
                state.NavigationState,
                state.BrowseLayoutPreferences,
                state.SortingPreferences
                );

            return newState;
        }

        /// <summary>
        /// Removes the id whether or not it is cached; a missing id is a no-op, and nothing is
        /// configured again as a result.
        /// </summary>
        static BrowseState RemoveBlacklistedDevice(BrowseState state, BrowseRemoveBlacklistedEndpoint action) 
        {
            HashSet<string>     blacklistedEndpoints = new HashSet<string>(state.BlacklistedEndpoints);
            
            blacklistedEndpoints.Remove(action.EndpointId);

            BrowseState newState    = new BrowseState(
                state.IsSearching,
                state.MediaEndpointCache,
                state.AvailableMediaEndpoints,
                state.UnavailableMediaEndpoints,
                state.HiddenMediaEndpoints,
                state.ConfiguredMediaEndpoints,
                state.StreamingServiceState,
                state.RadioPresetsState,
                blacklistedEndpoints,
                state.NavigationState,
                state.BrowseLayoutPreferences,
                state.SortingPreferences
                );

            return newState;
        }

        /// <summary>
        /// Sets or replaces the layout for action.Id in a copy of the map; the copy constructor
        /// needs a non-null BrowseLayoutPreferences.
        /// </summary>
        static BrowseState SetLayoutPreference(BrowseState state, BrowseSetLayoutPreference action) 
        {
            Dictionary<string, ViewModels.ELayoutMode>     layoutPreferences = new Dictionary<string, ViewModels.ELayoutMode>(state.BrowseLayoutPreferences);
            layoutPreferences[action.Id] = action.LayoutMode;

            BrowseState newState    = new BrowseState(
                state.IsSearching,
                state.MediaEndpointCache,
                state.AvailableMediaEndpoints,
                state.UnavailableMediaEndpoints,
                state.HiddenMediaEndpoints,
                state.ConfiguredMediaEndpoints,
                state.StreamingServiceState,
                state.RadioPresetsState,
                state.BlacklistedEndpoints,
                state.NavigationState,
                layoutPreferences,
                state.SortingPreferences
                );

            return newState;
        }

        /// <summary>
        /// Removing a missing key leaves the copied map unchanged.
        /// </summary>
        static BrowseState RemoveLayoutPreference(BrowseState state, BrowseRemoveLayoutPreference action) 
        {
            Dictionary<string, ViewModels.ELayoutMode>     layoutPreferences = new Dictionary<string, ViewModels.ELayoutMode>(state.BrowseLayoutPreferences);
            layoutPreferences.Remove(action.Id);

            BrowseState newState    = new BrowseState(
                state.IsSearching,
                state.MediaEndpointCache,
                state.AvailableMediaEndpoints,
                state.UnavailableMediaEndpoints,
                state.HiddenMediaEndpoints,
                state.ConfiguredMediaEndpoints,
                state.StreamingServiceState,
                state.RadioPresetsState,
                state.BlacklistedEndpoints,
                state.NavigationState,
                layoutPreferences,
                state.SortingPreferences
                );

            return newState;
        }

        /// <summary>
        /// Sets or replaces the option for EndpointKey in a copy; SortingPreferences must be
        /// non-null, which PrepareForStartup ensures.
        /// </summary>
        static BrowseState SetContentSortingPreference(BrowseState state, SetSortingPreference action) 
        {
            Dictionary<string, EContentSortingOption>     sortingPreferences = state.SortingPreferences.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            sortingPreferences[action.EndpointKey] = action.SortingOption;

            BrowseState newState    = new BrowseState(
                state.IsSearching,
                state.MediaEndpointCache,
                state.AvailableMediaEndpoints,
                state.UnavailableMediaEndpoints,
                state.HiddenMediaEndpoints,
                state.ConfiguredMediaEndpoints,
                state.StreamingServiceState,
                state.RadioPresetsState,
                state.BlacklistedEndpoints,
                state.NavigationState,
                state.BrowseLayoutPreferences,
                sortingPreferences
                );

            return newState;
        }

        /// <summary>
        /// Copies the configured and hidden lists into fallbackSettings, and passes the navigation
        /// state and blacklist instances on directly. Streaming-service status, availability,
        /// searching, layout and sorting preferences are not written here.
        /// </summary>
        void UpdateSettings(BrowseState state) 
        {
            fallbackSettings.ConfiguredEndpoints    = state.ConfiguredMediaEndpoints.ToList();
            fallbackSettings.HiddenEndpoints        = state.HiddenMediaEndpoints.ToList();
            // Only configured ids other than "radio" are saved. Example: cache {radio, a, b} with
            // configured [radio, a] saves {a}.
            fallbackSettings.EndpointCache          = state.MediaEndpointCache.Where(v => (v.Key != "radio") && (state.ConfiguredMediaEndpoints.Contains(v.Key))).ToDictionary(v => v.Key, v => v.Value);
            fallbackSettings.NavigationState        = state.NavigationState;
            fallbackSettings.BlacklistedEndpoints   = state.BlacklistedEndpoints;
        }

        /// <summary>
        /// Keeps each saved entry that is not a Device and is either configured or a streaming
        /// service, resetting it to Searching. Example: a configured device is dropped, an
        /// unconfigured streaming service is kept as Searching, and an unconfigured non-streaming
        /// endpoint is dropped.
        /// </summary>
        private static Dictionary<string, MediaEndpointState> GetEndpointCacheForStartup( IDictionary<string, MediaEndpointState> previousState, 
                                                                                            IReadOnlyCollection<string> configuredEndpointIds)
        {
            Dictionary<string, MediaEndpointState> endpointCacheForTheStart = new Dictionary<string, MediaEndpointState>();

            // With no saved cache, startup begins with an empty cache, and only the radio and
            // peldevio ids remain configured.
            if (previousState == null)
                return endpointCacheForTheStart;

            foreach (KeyValuePair<string, MediaEndpointState> cachedEndpoint in previousState)
            {
                string id = cachedEndpoint.Key;
                MediaEndpointState state = cachedEndpoint.Value;

                bool endpointIsConfigured = configuredEndpointIds.Contains(id);
                bool endpointAutoRemoves = state.SubType == EMediaEndpointSubType.Device;
                bool endpointIsStreamingService = state.Type == EMediaEndpointType.StreamingService;

                // on startup, we want to reset the state of all media endpoints, configured or not so that they are not in a discovered or fallen over state
                // with the exception of devices, which will be re-asserted on discovery, so we should remove their cached entries to hold them to the same standard
                if (!endpointAutoRemoves && (endpointIsConfigured || endpointIsStreamingService))
                {
                    MediaEndpointState newState = new MediaEndpointState(   id,
                                                                            state.Name,
                                                                            state.Type,
                                                                            state.SubType,
                                                                            EMediaEndpointDiscoveryState.Searching,
                                                                            state.Artwork,
                                                                            state.SupportsList,
                                                                            state.SupportsSearch,
                                                                            state.SupportsTabs
                                                                        );
                    // Add cannot hit a duplicate key because the source dictionary's keys are
                    // unique.
                    endpointCacheForTheStart.Add(id, newState);
                }
            }
            return endpointCacheForTheStart;
        }
    }
}
