/*
 * Keeps a lock-guarded map from room id to room, filled from a house's full room list, and
 * republishes list and current-room changes as Rx streams. SubscribeToHouse attaches two callback
 * watchers: the all-rooms watcher updates the map and emits discovered or undiscovered events, and
 * the rooms watcher emits added or removed events, repeated on the current-room streams when the
 * id matches the current room. SubscribeToStore follows the store's current room id, and each
 * distinct change emits a removed event for the old id and an added event for the new one, with
 * the room taken from the map. The map and current room id are shared under one lock, and events
 * are raised outside it. Dispose detaches the watchers and the store subscription, disposes the
 * subjects and empties the map.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using CyreTro.Os.App;
using Redux;
using CacheDictionary = System.Collections.Generic.Dictionary<string, CyreTro.Os.App.IStandardRoom>;

namespace bravarex.Core.Common
{
    /// <summary>
    /// Each combined stream merges its added and removed streams, so a subscriber to it sees both
    /// kinds in arrival order.
    /// </summary>
    internal interface IStandardRoomCache : IDisposable
    {
        IObservable<RoomChange> WhenRoomChangeOccurs { get; }
        IObservable<RoomChange> WhenRoomAdded { get; }
        IObservable<RoomChange> WhenRoomRemoved { get; }
        IObservable<RoomChange> WhenSystemChangeOccurs { get; }
        IObservable<RoomChange> WhenSystemDiscovered { get; }
        IObservable<RoomChange> WhenSystemUndiscovered { get; }
        IObservable<RoomChange> WhenCurrentRoomChangeOccurs { get; }
        IObservable<RoomChange> WhenCurrentRoomAdded { get; }
        IObservable<RoomChange> WhenCurrentRoomRemoved { get; }

        /// <summary>
        /// Both lists stay null until SubscribeToHouse assigns them.
        /// </summary>
        IWatchableOrdered<IStandardRoom> RoomsList { get; }
        IWatchableOrdered<IStandardRoom> RoomsAllList { get; }

        void SubscribeToStore(IStore<AppState> store);
        void SubscribeToHouse(IStandardHouse house);

        IStandardRoom GetRoomById( string roomId );
    }

    internal class StandardRoomCache : IStandardRoomCache
    {
        /// <summary>
        /// Each merged property subscribes to its two subjects only when it is itself subscribed
        /// to, so it needs no disposal of its own.
        /// </summary>
        public StandardRoomCache( IWatchableThread thread )
        {
            this.thread = thread;

            lockObject = new object();

            disposeHandler = new DisposeHandler();
            roomCache = new CacheDictionary();
            roomsWatcher = new CallbackWatcher(
                    OnRoomAdd,
                    OnRoomRemove
                );
            // The index is discarded because the map is keyed by room id, not by list position.
            roomsAllWatcher = new CallbackWatcher(
                    (IStandardRoom r, uint _) => OnRoomsAllAdd(r),
                    (IStandardRoom r, uint _) => OnRoomsAllRemove(r)
                );
            standardHouse = null;
            observableRoomAdded = new Subject<RoomChange>();
            observableRoomRemoved = new Subject<RoomChange>();
            observableSystemDiscovered = new Subject<RoomChange>();
            observableSystemUndiscovered = new Subject<RoomChange>();
            observableCurrentRoomAdded = new Subject<RoomChange>();
            observableCurrentRoomRemoved = new Subject<RoomChange>();
            WhenRoomChangeOccurs = Observable.Merge(observableRoomAdded, observableRoomRemoved);
            WhenSystemChangeOccurs = Observable.Merge(observableSystemDiscovered, observableSystemUndiscovered);
            WhenCurrentRoomChangeOccurs = Observable.Merge(observableCurrentRoomAdded, observableCurrentRoomRemoved);
        }

        #region IRoomCache

        public IObservable<RoomChange> WhenRoomChangeOccurs { get; }
        public IObservable<RoomChange> WhenRoomAdded => observableRoomAdded;
        public IObservable<RoomChange> WhenRoomRemoved => observableRoomRemoved;
        public IObservable<RoomChange> WhenSystemChangeOccurs { get; }
        public IObservable<RoomChange> WhenSystemDiscovered => observableSystemDiscovered;
        public IObservable<RoomChange> WhenSystemUndiscovered => observableSystemUndiscovered;
        public IObservable<RoomChange> WhenCurrentRoomChangeOccurs { get; }
        public IObservable<RoomChange> WhenCurrentRoomAdded => observableCurrentRoomAdded;
        public IObservable<RoomChange> WhenCurrentRoomRemoved => observableCurrentRoomRemoved;
        public IWatchableOrdered<IStandardRoom> RoomsList { get; private set; }
        public IWatchableOrdered<IStandardRoom> RoomsAllList { get; private set; }

        /// <summary>
        /// A null id returns null without touching the map, since Dictionary throws on a null key;
        /// an unknown id also returns null. The lock is re-entrant, so OnCurrentRoomIdChanged can
        /// call this while already holding it.
        /// </summary>
        public IStandardRoom GetRoomById( string roomId )
        {
            lock( lockObject )
            {
                IStandardRoom room = null;

                if( roomId != null )
                {
                    roomCache.TryGetValue( roomId, out room );
                }

                return room;
            }
        }

        #endregion IRoomCache

        public void SubscribeToStore( IStore<AppState> store )
        {
            thread.Assert();

            // DistinctUntilChanged passes on only real changes of the id: states with current room
            // "A", "A", "B" produce one call for "A" and one for "B".
            storeSubscription = store
                .Select(( state ) => state.House.CurrentRoom )
                .DistinctUntilChanged()
                .Subscribe( OnCurrentRoomIdChanged );
        }

        public void SubscribeToHouse( IStandardHouse house )
        {
            house.Network.Assert();

            // The watchers are attached before the list properties are set, and Dispose later uses
            // those properties to detach them.
            house.Rooms.AddWatcher( roomsWatcher );
            house.RoomsAll.AddWatcher( roomsAllWatcher );

            RoomsList = house.Rooms;
            RoomsAllList = house.RoomsAll;
        }

        #region IRoomWatcher

        internal void OnRoomsAllAdd( IStandardRoom room )
        {
            string roomId = room.Id;
            lock( lockObject )
            {
                // A room whose id is already present replaces the stored entry, so the map holds
                // the latest object for each id.
                if (roomCache.ContainsKey(roomId))
                {
                    roomCache[roomId] = room;
                }
                else
                {
                    roomCache.Add(roomId, room);
                }
            }

            // The event is raised after the lock is released, so subscribers can call GetRoomById
            // without contending with this method.
            var change = RoomChange.WhenRoomDiscovered( roomId, room );
            observableSystemDiscovered.OnNext( change );
        }

        internal void OnRoomsAllRemove( IStandardRoom room )
        {
            string roomId = room.Id;
            lock( lockObject )
            {
                // Removing an id that is absent does nothing, but the undiscovered event is still
                // raised.
                roomCache.Remove( roomId );
            }

            var change = RoomChange.WhenRoomUndiscovered( roomId, room );
            observableSystemUndiscovered.OnNext( change );
        }

        internal void OnRoomAdd( IStandardRoom room, uint index )
        {
            string roomId = room.Id;
            bool isCurrentRoom = false;
            lock( lockObject )
            {
                // Only the comparison is made under the lock; the events below go out unlocked and
                // use this snapshot.
                isCurrentRoom = roomId == currentRoomId;
            }

            // One change object, carrying the real list index, goes to the added stream and, for
            // the current room, to the current-room stream as well.
            var change = RoomChange.WhenRoomAdded( roomId, room, index );
            observableRoomAdded.OnNext( change );
            if( isCurrentRoom )
            {
                observableCurrentRoomAdded.OnNext( change );
            }
        }

        internal void OnRoomRemove( IStandardRoom room, uint index )
        {
            string roomId = room.Id;
            bool isCurrentRoom = false;
            lock( lockObject )
            {
                // Removal follows the same rule as OnRoomAdd: a current-room removed event goes
                // out only when the removed room's id matches the current one.
                isCurrentRoom = roomId == currentRoomId;
            }
            var change = RoomChange.WhenRoomRemoved( roomId, room, index );
            observableRoomRemoved.OnNext( change );
            if( isCurrentRoom )
            {
                observableCurrentRoomRemoved.OnNext( change );
            }
        }

        /// <summary>
        /// The old room object is passed as null, and both events use uint.MaxValue as the index
        /// because they come from no list position. Changing from "A" to "B" emits removed("A",
        /// null) and then added("B", room B, or null if "B" is not yet in the map). On the first
        /// call the old id is null.
        /// </summary>
        private void OnCurrentRoomIdChanged(string newRoomId)
        {
            thread.Assert();

            string oldCurrentRoomId;
            string newCurrentRoomId;
            IStandardRoom newCurrentRoom;
            lock (lockObject)
            {
                oldCurrentRoomId = currentRoomId;
                currentRoomId = newRoomId;

                newCurrentRoomId = currentRoomId;
                // The new room is looked up in the same lock as the id change, so the pair is
                // consistent.
                newCurrentRoom = GetRoomById(newCurrentRoomId);
            }

            // Ensure subject callbacks are only created if IDisposable not called yet.
            disposeHandler.WhenNotDisposed(()=>
            {
                observableCurrentRoomRemoved.OnNext(RoomChange.WhenRoomRemoved(oldCurrentRoomId, null, uint.MaxValue));
                observableCurrentRoomAdded.OnNext(RoomChange.WhenRoomAdded(newCurrentRoomId, newCurrentRoom, uint.MaxValue));
            });
        }
        #endregion IRoomWatcher


        #region System.IDisposable

        /// <summary>
        /// Callers should dispose once they stop using the cache, to release the watchers, the
        /// store subscription and the subjects.
        /// </summary>
        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        [ SuppressMessage( "Microsoft.Usage", "CA1816:Dispose methods should call SuppressFinalize", Justification = "deliberate pattern" ) ]
        protected virtual void Dispose( bool disposing )
        {
            if( disposing )
            {
                // Ensure any subject callbacks encounter disposed flag.
                disposeHandler.Dispose();

                // We will try to dereference any Watchable we have a
                // reference to. This will probably be by mistake, so we
                // need to remove the sources of subject callbacks.
                IWatchableThread watchable = ( RoomsList ?? RoomsAllList ?? null ) as IWatchableThread;
                // The watchers are detached and both lists cleared only when the list object can
                // be cast to IWatchableThread; otherwise both stay attached.
                if(watchable != null)
                {
                    watchable.Assert();

                    RoomsList?.RemoveWatcher( roomsWatcher );
                    RoomsAllList.RemoveWatcher( roomsAllWatcher );

                    RoomsList = null;
                    RoomsAllList = null;
                }

                storeSubscription?.Dispose();
                storeSubscription = null;

                // After Dispose, OnNext on an Rx Subject throws ObjectDisposedException, which is
                // why the dispose flag above is set before this point.
                observableRoomAdded.Dispose();
                observableRoomRemoved.Dispose();
                observableSystemDiscovered.Dispose();
                observableSystemUndiscovered.Dispose();
                observableCurrentRoomAdded.Dispose();
                observableCurrentRoomRemoved.Dispose();

                roomCache.Clear();
            }
        }

        #endregion System.IDisposable


        #region Private members

        /// <summary>
        /// Only add and remove are forwarded; move, open, close and initialised are ignored, so a
        /// room changing position raises no event.
        /// </summary>
        private class CallbackWatcher : IOrderedWatcher<IStandardRoom>
        {
            internal CallbackWatcher(
                    Action<IStandardRoom, uint> onAdd,
                    Action<IStandardRoom, uint> onRemove
                )
            {
                this.onAdd = onAdd;
                this.onRemove = onRemove;
            }

            public void OrderedAdd( IStandardRoom aItem, uint aIndex )
            {
                onAdd( aItem, aIndex );
            }

            public void OrderedRemove( IStandardRoom aItem, uint aIndex )
            {
                onRemove( aItem, aIndex );
            }

            public void OrderedClose() { }
            public void OrderedInitialised() { }
            public void OrderedMove( IStandardRoom aItem, uint aFrom, uint aTo ) { }
            public void OrderedOpen() { }

            private readonly Action<IStandardRoom, uint> onAdd;
            private readonly Action<IStandardRoom, uint> onRemove;
        }

        /// <summary>
        /// Guards roomCache and currentRoomId, which are touched both by watcher callbacks and by
        /// store callbacks.
        /// </summary>
        private readonly object lockObject;
        private readonly IWatchableThread thread;
        private readonly CallbackWatcher roomsWatcher;
        private readonly DisposeHandler disposeHandler;
        private readonly CallbackWatcher roomsAllWatcher;
        private readonly CacheDictionary roomCache;

        private readonly Subject<RoomChange> observableRoomAdded;
        private readonly Subject<RoomChange> observableRoomRemoved;
        private readonly Subject<RoomChange> observableSystemDiscovered;
        private readonly Subject<RoomChange> observableSystemUndiscovered;
        private readonly Subject<RoomChange> observableCurrentRoomAdded;
        private readonly Subject<RoomChange> observableCurrentRoomRemoved;

        /// <summary>
        /// Null until the store first emits; while null, no room id added or removed compares equal
        /// to it, except a null one.
        /// </summary>
        private string currentRoomId;
        private IStandardHouse standardHouse;
        private IDisposable storeSubscription;

        #endregion Private members
    }
}
