/*
 * Follows the listener collection of a room's current zone sender and publishes the listeners'
 * states and grouping states to the store. Each new ZoneSender value moves this watcher from the
 * old sender's Listeners to the new one. Every add or remove of a listener rebuilds both outputs
 * from the per-listener watchers and dispatches them. A state change reported by any single
 * listener watcher does the same.
 */
using System;
using System.Collections.Generic;

using Redux;

using CyreTro.Os.App;

using bravarex.Core.House.Store;
using bravarex.Core.SelectedRoom.Store;

namespace bravarex.Core.House.Watchers
{
    class RoomListenersWatcher : IOrderedWatcher<IStandardRoom>, IDisposable
    {
        readonly string roomId;
        readonly IStore<AppState> store;

        readonly IDisposable senderWatcher;
        IZoneSender currentSender;
        /// <summary>
        /// Each entry is keyed by listener room id and owns its RoomListenerWatcher until that
        /// listener is removed or this object is disposed.
        /// </summary>
        readonly Dictionary<string, RoomListenerWatcher> listenerWatchers;

        public RoomListenersWatcher(string roomId, IStandardRoom room, IStore<AppState> store)
        {
            this.store = store;
            this.roomId = roomId;
            listenerWatchers = new Dictionary<string, RoomListenerWatcher>();

            senderWatcher = room.ZoneSender.ToObservable()
                .Subscribe(OnZoneSenderChanged);
        }

        void OnZoneSenderChanged(IZoneSender sender)
        {
            currentSender?.Listeners?.RemoveWatcher(this);
            currentSender = sender;
            currentSender.Listeners.AddWatcher(this);
        }

        public void OrderedInitialised() { }

        public void OrderedOpen() { }

        public void OrderedClose() { }

        /// <summary>
        /// Listener order and positions are not used. The published list follows the dictionary's
        /// enumeration, not the ordered index.
        /// </summary>
        public void OrderedMove(IStandardRoom room, uint from, uint to) { }

        public void OrderedAdd(IStandardRoom listenerRoom, uint index)
        {
            var id = listenerRoom.Id;
            var watcher = new RoomListenerWatcher(id, listenerRoom.Name, listenerRoom.Standby,
                listenerRoom.ZoneReceiver, listenerRoom.StaticZoneReceivers);

            // A listener id that is already present makes Dictionary.Add throw.
            listenerWatchers.Add(id, watcher);

            watcher.OnListenerStateChanged += WhenAListenerChangesState;

            // Publishes immediately so that the store includes the new listener without waiting
            // for its first state change.
            WhenAListenerChangesState(null, EventArgs.Empty);
        }

        public void OrderedRemove(IStandardRoom listenerRoom, uint index)
        {
            var id = listenerRoom.Id;

            // Remove events for an id this watcher never added are ignored.
            if (listenerWatchers.TryGetValue(id, out var watcher))
            {
                watcher.OnListenerStateChanged -= WhenAListenerChangesState;

                listenerWatchers.Remove(id);
                watcher.Dispose();

                WhenAListenerChangesState(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Both collections are rebuilt from scratch on every call, so an empty dictionary
        /// dispatches an empty list and an empty map.
        /// </summary>
        void WhenAListenerChangesState(object sender, EventArgs e)
        {
            var roomStates = new List<ListeningRoomState>(listenerWatchers.Count);
            var groupStates = new Dictionary<string, RoomGroupingState>(listenerWatchers.Count);

            foreach (var watcher in listenerWatchers)
            {
                roomStates.Add(watcher.Value.ListenerState);
                groupStates.Add(watcher.Key, watcher.Value.ListenerState.RoomGroupingInfo);
            }

            store.Dispatch(new SetRoomGroupingStates(groupStates));
            store.Dispatch(new RoomListeners(roomId, roomStates));
        }

        public void Dispose()
        {
            currentSender?.Listeners?.RemoveWatcher(this);
            currentSender = null;

            senderWatcher.Dispose();

            // Each per-listener watcher is disposed before the map is emptied.
            foreach (var watcher in listenerWatchers.Values)
            {
                watcher.Dispose();
            }

            listenerWatchers.Clear();

            GC.SuppressFinalize(this);
        }
    }
}
