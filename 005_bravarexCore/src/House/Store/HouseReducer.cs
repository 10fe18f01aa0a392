/*
 * Keeps the house-wide room state as a Redux-style reducer that never edits the old HouseState.
 * Reduce picks a helper by action type, and each helper builds a new HouseState from copied
 * collections; an action no case matches keeps the old reference at first. After the switch, the
 * navigation component reducer may update the navigation state, and that result is folded into a
 * fresh HouseState. FixupRoomIds then maps every room id through GetRootRoomId. When either the
 * house part or the navigation part changed reference, the current room id and its RoomState are
 * written to the injected IHouseSettings.
 */
namespace bravarex.Core.House.Store
{
    internal class HouseReducer
    {
        private readonly global::meldaTo.ILog log;
        private readonly global::CyreTro.Os.App.ITagManager tagManager;
        /// <summary>
        /// Receives the current room id and its RoomState after each Reduce call that changed
        /// anything; writing to it is the reducer's only side effect besides logging.
        /// </summary>
        private readonly IHouseSettings fallbackSettings;

        /// <summary>
        /// Owns the navigation part of HouseState; it is built once with the "Rooms" name and a
        /// true flag, and every action that reaches Reduce goes through it unless a case below
        /// already produced the navigation state.
        /// </summary>
        private readonly bravarex.Core.Navigation.Store.INavigationReducerComponent navigationReducer;

        public HouseReducer(global::meldaTo.ILog log, IHouseSettings fallbackSettings)
        {
            this.log = log;
            this.tagManager = new global::CyreTro.Os.App.TagManager();
            this.fallbackSettings = fallbackSettings;

            this.navigationReducer = new bravarex.Core.Navigation.Store.NavigationReducerComponent(
                this.log,
                "Rooms",
                true);
        }

        /// <summary>
        /// Returns a new HouseState on every call, even for an unrecognised action, because the
        /// navigation state is always folded in and the room-id fixup always runs; input and output
        /// are therefore never the same reference.
        /// </summary>
        public HouseState Reduce(HouseState state, global::Redux.IAction action)
        {
            HouseState nextState = state;
            bravarex.Core.Navigation.Store.ComponentNavigationState? navState = null;

            switch (action)
            {
                // Startup clears the room cache and both room lists and turns searching on, but
                // keeps the current room, navigation state and listeners; the navigation component
                // is then asked to prepare rather than to reduce.
                case global::Core.Common.Redux.PrepareForStartup act:
                    nextState = new HouseState(
                        new Dictionary<string, RoomState>(),
                        Array.Empty<string>(),
                        Array.Empty<string>(),
                        state.CurrentRoom,
                        isSearchingForRooms: true,
                        state.NavigationState,
                        state.Listeners);
                    navState = this.navigationReducer.PrepareForStartup(nextState.NavigationState, act, null);
                    break;
                // An app update resets navigation to Empty; because navState is then non-null, the
                // component's Reduce is skipped for this action.
                case AppUpdated _:
                    navState = bravarex.Core.Navigation.Store.ComponentNavigationState.Empty;
                    break;
                case HouseSetCurrentRoom act:
                    nextState = HouseSetCurrentRoom(state, act);
                    break;
                case RoomAddToCache act:
                    nextState = RoomAddToCache(state, act);
                    break;
                case RoomRemoveFromCache act:
                    nextState = RoomRemoveFromCache(state, act);
                    break;
                case RoomAdd act:
                    nextState = RoomAdd(state, act);
                    break;
                case RoomRemove act:
                    nextState = RoomRemove(state, act);
                    break;
                case SetDiscoveryState act:
                    nextState = SetDiscoveryState(state, act);
                    break;
                case RoomDiscoveryModeratorFired act:
                    nextState = RoomDiscoveryModeratorFired(state, act);
                    break;
                case HouseSetSearching act:
                    nextState = SetSearching(state, act);
                    break;
                case RoomListeners act:
                    nextState = RoomListeners(state, act);
                    break;
                case SetRoomSenderEnabled act:
                    nextState = RoomSenderEnabled(state, act);
                    break;
                case SetRoomGroupingStates act:
                    nextState = SetRoomGroupingState(state, act);
                    break;
                case SetRoomBasicInfo act:
                    nextState = SetRoomBasicInfo(state, act);
                    break;
            }

            // Every helper in the switch returns a new object, so this is true for each matched
            // action and false only when no case matched.
            bool updateSettings = !object.ReferenceEquals(nextState, state);

            // Actions that did not already set navState go to the navigation component here, and
            // the component sees the navigation state after the house part was reduced.
            navState = navState
                ?? this.navigationReducer.Reduce(nextState.NavigationState, action);
            // A navigation change on its own, signalled by a new reference, is also enough to
            // persist settings.
            updateSettings = updateSettings || !object.ReferenceEquals(
                navState, nextState.NavigationState);

            // Always override the component navigation state.
            nextState = new HouseState(
                nextState.RoomCache,
                nextState.RoomsAvailable,
                nextState.RoomsUnavailable,
                nextState.CurrentRoom,
                nextState.IsSearchingForRooms,
                navState,
                nextState.Listeners);

            // The fixup runs after navigation is folded in, so the returned state and the settings
            // written below both already use root room ids.
            nextState = FixupRoomIds(nextState, this.log);

            if (updateSettings)
                UpdateSettings(nextState);

            return nextState;
        }

        /// <summary>
        /// Only CurrentRoom changes; the id is not checked against the cache, so UpdateSettings may
        /// then persist a null RoomState.
        /// </summary>
        private HouseState HouseSetCurrentRoom(HouseState state, HouseSetCurrentRoom action)
        {
            return new HouseState(state.RoomCache, state.RoomsAvailable, state.RoomsUnavailable, action.RoomId, state.IsSearchingForRooms, state.NavigationState, state.Listeners);
        }

        /// <summary>
        /// Creates or overwrites a cache entry from the action's descriptive fields. UDN entries
        /// merge: the action's values win and UDNs only the old entry had are kept, e.g. action
        /// {u1: Searching} over old {u1: Undiscovered, u2: X} gives {u1: Searching, u2: X}. Every
        /// other per-room field (sender flag, grouping, metatext, metadata, standby, transport) is
        /// reset to its default even when the room existed. The room lists are left alone.
        /// </summary>
        private HouseState RoomAddToCache(HouseState state, RoomAddToCache action)
        {
            var handledUdns = new Dictionary<string, ERoomDiscoveryState>(action.Udn);
            var roomCache = new Dictionary<string, RoomState>(state.RoomCache);

            if (roomCache.ContainsKey(action.RoomId))
            {
                foreach (var kvp in roomCache[action.RoomId].Udn.Where(v => !handledUdns.ContainsKey(v.Key)))
                    handledUdns.Add(kvp.Key, kvp.Value);
            }
            var newRoom = new RoomState(action.RoomId, action.Name, action.Location, action.ProductImage, action.ProductHiresImage, handledUdns, false, new bravarex.Core.SelectedRoom.Store.RoomGroupingState(), action.ModelName, global::CyreTro.Os.InfoMetatext.Empty, null, global::CyreTro.Os.App.EStandby.eStandbyNotSupported, "Unknown");
            roomCache[action.RoomId] = newRoom;

            return new HouseState(roomCache, state.RoomsAvailable, state.RoomsUnavailable, state.CurrentRoom, state.IsSearchingForRooms, state.NavigationState, state.Listeners);
        }

        /// <summary>
        /// Drops the room from the cache and removes one occurrence of it from the unavailable
        /// list; RoomsAvailable is left unchanged.
        /// </summary>
        private HouseState RoomRemoveFromCache(HouseState state, RoomRemoveFromCache action)
        {
            var roomCache = new Dictionary<string, RoomState>(state.RoomCache);
            roomCache.Remove(action.RoomId);
            var list = new List<string>(state.RoomsUnavailable);
            if (state.RoomsUnavailable.Contains(action.RoomId))
                list.Remove(action.RoomId);

            return new HouseState(roomCache, state.RoomsAvailable, list, state.CurrentRoom, state.IsSearchingForRooms, state.NavigationState, state.Listeners);
        }

        /// <summary>
        /// Moves a cached room into RoomsAvailable at action.Index and out of RoomsUnavailable. It
        /// then strips the UDNs it claims from every other room, so those UDNs no longer appear
        /// under any other room.
        /// </summary>
        private HouseState RoomAdd(HouseState state, RoomAdd action)
        {
            // The room must already be in the cache; the UDN loop below leaves its own entry
            // unchanged.
            global::CyreTro.Os.App.Do.Assert(state.RoomCache.ContainsKey(action.RoomId));
            var list = new List<string>(state.RoomsAvailable);
            // An id that is already available is only logged; it is still inserted, and the
            // Distinct in FixupRoomIds then keeps only the first of the two positions.
            if (list.Contains(action.RoomId))
                global::MvvmCross.Mvx.IoCProvider.Resolve<global::meldaTo.ILog>().With("House Reducer", "RoomAdd").Write("Something went very wrong...");
            // Insert throws ArgumentOutOfRangeException when Index is negative or greater than the
            // current count, e.g. index 3 into a list of two ids.
            list.Insert(action.Index, action.RoomId);
            var unavailable = new List<string>(state.RoomsUnavailable);
            unavailable.Remove(action.RoomId);

            // The set of UDN strings taken from the action, used for quick membership checks while
            // filtering the other rooms.
            var newRoomUdns = new HashSet<string>(action.Udn);
            var newRoomCache = state.RoomCache
                .Select(x =>
                {
                    // Skip this room if it is the room to be added
                    if (x.Key == action.RoomId || !x.Value.Udn.Any())
                        return x;

                    // Example: if the added room claims u1 and another room holds {u1, u2}, that
                    // room keeps only u2, with u2's old discovery state.
                    var r = x.Value;
                    var newRoomState = new RoomState(
                        r.Id,
                        r.Name,
                        r.Location,
                        r.ProductImage,
                        r.ProductHiresImage,
                        udn: r.Udn.Where(udn => !newRoomUdns.Contains(udn.Key))
                                .ToDictionary(udnKvp => udnKvp.Key, udnKvp => udnKvp.Value),
                        r.SenderEnabled,
                        r.GroupingState,
                        r.ModelName,
                        r.RoomInfoMetatext,
                        r.RoomMediaMetadata,
                        r.Standby,
                        r.TransportState);

                    return new KeyValuePair<string, RoomState>(x.Key, newRoomState);
                })
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            return new HouseState(newRoomCache, list, unavailable, state.CurrentRoom, state.IsSearchingForRooms, state.NavigationState, state.Listeners);
        }

        /// <summary>
        /// Marks a cached room as gone without deleting it. Its UDN keys stay but all become
        /// Undiscovered, the id moves from RoomsAvailable to RoomsUnavailable, and its own listener
        /// entry is dropped.
        /// </summary>
        private HouseState RoomRemove(HouseState state, RoomRemove action)
        {
            global::CyreTro.Os.App.Do.Assert(state.RoomCache.ContainsKey(action.RoomId));
            var old = state.RoomCache[action.RoomId];
            var empty = old.Udn.Select(v => new KeyValuePair<string, ERoomDiscoveryState>(v.Key, ERoomDiscoveryState.Undiscovered)).ToDictionary(v => v.Key, v => v.Value);
            var roomCache = new Dictionary<string, RoomState>(state.RoomCache);
            var newState = new RoomState(
                old.Id,
                old.Name,
                old.Location,
                old.ProductImage,
                old.ProductHiresImage,
                empty,
                old.SenderEnabled,
                old.GroupingState,
                old.ModelName,
                old.RoomInfoMetatext,
                old.RoomMediaMetadata,
                old.Standby,
                old.TransportState);
            roomCache[action.RoomId] = newState;

            var unavailableRooms = new List<string>(state.RoomsUnavailable);
            // Add does not check for an existing copy; if the id is already there it is listed
            // twice until FixupRoomIds applies Distinct.
            unavailableRooms.Add(action.RoomId);
            // The unavailable list is kept sorted by room name from the cache, so every id in it
            // must have a cache entry or the lookup throws KeyNotFoundException.
            unavailableRooms = unavailableRooms.OrderBy(x => state.RoomCache[x].Name).ToList();
            var availableRooms = new List<string>(state.RoomsAvailable);
            availableRooms.Remove(action.RoomId);

            // Removing a Room happens when it is no longer discovered. This means we don't want to listen
            // to it anymore.
            var runningListeners = state.Listeners
                .Where(kvp => kvp.Key != action.RoomId);
            // Only the listener entry keyed by this room is removed; listener entries of other
            // rooms that mention it are kept as they are.
            var copy = new Dictionary<string, IReadOnlyCollection<ListeningRoomState>>();
            foreach (var kvp in runningListeners)
                copy.Add(kvp.Key, kvp.Value);

            return new HouseState(roomCache, availableRooms, unavailableRooms, state.CurrentRoom, state.IsSearchingForRooms, state.NavigationState, copy);
        }

        /// <summary>
        /// Replaces the listener collection stored for one room with a snapshot array of the
        /// action's listeners, adding the key if it is new. If the room is cached, its entry is
        /// replaced by a field-for-field copy, so the cache holds a new RoomState instance with
        /// unchanged values. A null cache becomes an empty dictionary.
        /// </summary>
        private HouseState RoomListeners(HouseState state, RoomListeners action)
        {
            var copy = new Dictionary<string, IReadOnlyCollection<ListeningRoomState>>();
            foreach (var kvp in state.Listeners)
                copy.Add(kvp.Key, kvp.Value);
            copy[action.RoomId] = action.Listeners.ToArray();

            var roomCache = state.RoomCache != null
                ? new Dictionary<string, RoomState>(state.RoomCache)
                : new Dictionary<string, RoomState>();
            var roomState = state.RoomCache?.ContainsKey(action.RoomId) ?? false
                ? state.RoomCache[action.RoomId]
                : null;
            if (roomState != null)
            {
                var newRoomState = new RoomState(
                    roomState.Id, roomState.Name, roomState.Location,
                    roomState.ProductImage, roomState.ProductHiresImage, roomState.Udn,
                    roomState.SenderEnabled, roomState.GroupingState, roomState.ModelName, roomState.RoomInfoMetatext, roomState.RoomMediaMetadata, roomState.Standby, roomState.TransportState);
                roomCache[action.RoomId] = newRoomState;
            }

            return new HouseState(roomCache, state.RoomsAvailable, state.RoomsUnavailable, state.CurrentRoom, state.IsSearchingForRooms, state.NavigationState, copy);
        }

        /// <summary>
        /// Changes only SenderEnabled; the cache indexer throws KeyNotFoundException if the room is
        /// not cached.
        /// </summary>
        private HouseState RoomSenderEnabled(HouseState state, SetRoomSenderEnabled action)
        {
            var old = state.RoomCache[action.RoomId];
            var newRoomState = new RoomState(
                old.Id,
                old.Name,
                old.Location,
                old.ProductImage,
                old.ProductHiresImage,
                old.Udn,
                action.Enabled,
                old.GroupingState,
                old.ModelName,
                old.RoomInfoMetatext,
                old.RoomMediaMetadata,
                old.Standby,
                old.TransportState);

            return new HouseState(
                new Dictionary<string, RoomState>(state.RoomCache) { [action.RoomId] = newRoomState },
                state.RoomsAvailable,
                state.RoomsUnavailable,
                state.CurrentRoom,
                state.IsSearchingForRooms,
                state.NavigationState,
                state.Listeners);
        }

        /// <summary>
        /// Applies each grouping state in the action to its room. Every key must be in the previous
        /// cache or the indexer throws, and rooms the action does not name keep their grouping.
        /// </summary>
        private HouseState SetRoomGroupingState(HouseState previousState, SetRoomGroupingStates action)
        {
            var newRoomCache = new Dictionary<string, RoomState>(previousState.RoomCache);

            foreach (var kvp in action.GroupingStates)
            {
                var old = previousState.RoomCache[kvp.Key];
                var state = new RoomState(
                    old.Id,
                    old.Name,
                    old.Location,
                    old.ProductImage,
                    old.ProductHiresImage,
                    old.Udn,
                    old.SenderEnabled,
                    kvp.Value,
                    old.ModelName,
                    old.RoomInfoMetatext,
                    old.RoomMediaMetadata,
                    old.Standby,
                    old.TransportState);
                newRoomCache[kvp.Key] = state;
            }

            return new HouseState(
                newRoomCache,
                previousState.RoomsAvailable,
                previousState.RoomsUnavailable,
                previousState.CurrentRoom,
                previousState.IsSearchingForRooms,
                previousState.NavigationState,
                previousState.Listeners);
        }

        /// <summary>
        /// Replaces the four live fields (metatext, media metadata, standby, transport state) of
        /// one cached room, keeping its identity, UDNs, sender flag and grouping.
        /// </summary>
        private HouseState SetRoomBasicInfo(HouseState previousState, SetRoomBasicInfo action)
        {
            var old = previousState.RoomCache[action.RoomId];
            var newRoomCache = new Dictionary<string, RoomState>(previousState.RoomCache);

            var roomState = new RoomState(
                old.Id,
                old.Name,
                old.Location,
                old.ProductImage,
                old.ProductHiresImage,
                old.Udn,
                old.SenderEnabled,
                old.GroupingState,
                old.ModelName,
                action.RoomMetatext,
                action.RoomMetadata,
                action.Standby,
                action.TransportState);

            newRoomCache[action.RoomId] = roomState;

            return new HouseState(
                newRoomCache,
                previousState.RoomsAvailable,
                previousState.RoomsUnavailable,
                previousState.CurrentRoom,
                previousState.IsSearchingForRooms,
                previousState.NavigationState,
                previousState.Listeners);
        }

        /// <summary>
        /// Sets the discovery state of one UDN of one room and adds the UDN if the room did not
        /// have it; the room itself must already be cached.
        /// </summary>
        private HouseState SetDiscoveryState(HouseState previousState, SetDiscoveryState action)
        {
            var old = previousState.RoomCache[action.RoomId];
            var oldUdn = new Dictionary<string, ERoomDiscoveryState>(old.Udn);
            oldUdn[action.Udn] = action.State;
            var state = new RoomState(
                old.Id,
                old.Name,
                old.Location,
                old.ProductImage,
                old.ProductHiresImage,
                oldUdn,
                old.SenderEnabled,
                old.GroupingState,
                old.ModelName,
                old.RoomInfoMetatext,
                old.RoomMediaMetadata,
                old.Standby,
                old.TransportState);
            var newRoomCache = new Dictionary<string, RoomState>(previousState.RoomCache);
            newRoomCache[action.RoomId] = state;

            return new HouseState(
                newRoomCache,
                previousState.RoomsAvailable,
                previousState.RoomsUnavailable,
                previousState.CurrentRoom,
                previousState.IsSearchingForRooms,
                previousState.NavigationState,
                previousState.Listeners);
        }

        /// <summary>
        /// Ends a discovery round: every UDN still Searching in any room becomes Undiscovered,
        /// other states stay, and IsSearchingForRooms is cleared.
        /// </summary>
        private HouseState RoomDiscoveryModeratorFired(HouseState previousState, RoomDiscoveryModeratorFired action)
        {
            var newRoomCache = new Dictionary<string, RoomState>();
            foreach (var roomState in previousState.RoomCache.Values)
            {
                var newUdn = roomState.Udn.Select(v => new KeyValuePair<string, ERoomDiscoveryState>(v.Key, v.Value == ERoomDiscoveryState.Searching ? ERoomDiscoveryState.Undiscovered : v.Value))
                    .ToDictionary(v => v.Key, v => v.Value);
                var newState = new RoomState(
                    roomState.Id,
                    roomState.Name,
                    roomState.Location,
                    roomState.ProductImage,
                    roomState.ProductHiresImage,
                    newUdn,
                    roomState.SenderEnabled,
                    roomState.GroupingState,
                    roomState.ModelName,
                    roomState.RoomInfoMetatext,
                    roomState.RoomMediaMetadata,
                    roomState.Standby,
                    roomState.TransportState);
                // The rebuilt cache is keyed by each RoomState's Id rather than the old dictionary
                // key. An entry stored under a different key therefore moves, and entries that
                // share an Id keep only the last one.
                newRoomCache[roomState.Id] = newState;
            }
            return new HouseState(
                newRoomCache,
                previousState.RoomsAvailable,
                previousState.RoomsUnavailable,
                previousState.CurrentRoom,
                false,
                previousState.NavigationState,
                previousState.Listeners);
        }

        /// <summary>
        /// Only IsSearchingForRooms changes.
        /// </summary>
        private HouseState SetSearching(HouseState state, HouseSetSearching action)
        {
            return new HouseState(state.RoomCache, state.RoomsAvailable, state.RoomsUnavailable, state.CurrentRoom, action.IsSearching, state.NavigationState, state.Listeners);
        }

        /// <summary>
        /// SingleOrDefault on a dictionary cannot find two matching keys. When the current room is
        /// null or not cached, it yields a default pair whose Value is null, so a null RoomState is
        /// stored; a null cache also stores null.
        /// </summary>
        private void UpdateSettings(HouseState state)
        {
            this.fallbackSettings.SelectedRoom = state.CurrentRoom;
            this.fallbackSettings.SelectedRoomState = state.RoomCache?.SingleOrDefault(v => v.Key == state.CurrentRoom).Value;
        }

        /// <summary>
        /// Normalises room ids through GetRootRoomId: both room lists, CurrentRoom, and the
        /// listener keys and listener ids; RoomCache keys are left as they are. Distinct keeps the
        /// first occurrence, so if a and b both give root r, [a, b, c] becomes [r, c]. Null lists
        /// become empty.
        /// </summary>
        private static HouseState FixupRoomIds(HouseState previousState, global::meldaTo.ILog log)
        {
            var roomsAvailable = previousState.RoomsAvailable?.Select(r => previousState.GetRootRoomId(r)).Distinct().ToList()
                ?? Enumerable.Empty<string>();
            var roomsUnavailable = previousState.RoomsUnavailable?.Select(r => previousState.GetRootRoomId(r)).Distinct().ToList()
                ?? Enumerable.Empty<string>();

            var currentRoom = previousState.GetRootRoomId(previousState.CurrentRoom);

            // Remove duplicate listeners and remove any additional Zone Ids (prior Songcast configuration).
            // Root room id is all that interests us here.
            var listeners = new Dictionary<string, IReadOnlyCollection<ListeningRoomState>>();
            foreach (var kvp in previousState?.Listeners)
            {
                var updatedListeners = kvp.Value.Select(itm => new ListeningRoomState
                    (previousState.GetRootRoomId(itm.Id), itm.Name, itm.Standby, itm.IsStaticZoneReceiver, itm.RoomGroupingInfo))
                    .ToArray();
                // Listener entries whose keys give the same root are merged by concatenation, with
                // entries seen earlier coming first.
                var key = previousState.GetRootRoomId(kvp.Key);

                if (listeners.ContainsKey(key))
                    updatedListeners = listeners[key].Concat(updatedListeners).ToArray();

                listeners[key] = updatedListeners;
            }

            // An id found in both lists is only logged; both lists keep it.
            if (roomsAvailable.Intersect(roomsUnavailable).Any() && log != null)
                log.With("HouseReducer", "FixupRoomIds")?.Write("Warning: RoomsAvailable and RoomsUnavailable have intersecting rooms: " + string.Join(",", roomsAvailable.Intersect(roomsUnavailable).ToArray()));

            return new HouseState(
                previousState.RoomCache,
                roomsAvailable,
                roomsUnavailable,
                currentRoom,
                previousState.IsSearchingForRooms,
                previousState.NavigationState,
                listeners);
        }
    }
}
