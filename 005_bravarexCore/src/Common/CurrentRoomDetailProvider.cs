/*
 * Publishes the current room's id and display name as observables, derived from a Redux store of
 * AppState. The constructor turns each store state into a small snapshot, and DistinctUntilChanged
 * with Comparer drops any state whose snapshot matches the one before it. Each state that remains
 * goes to OnRoomDetailsChanged, which pushes the id and then the name into two BehaviorSubjects.
 * Both subjects start with an empty string and give their latest value to any new subscriber.
 * Dispose ends the store subscription before it disposes the subjects.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using bravarex.Core.House.Store;
using bravarex.Core.House.ViewModels;
using bravarex.Core.ValueConverters.House;
using meldaTo;
using CyreTro.Os.App;
using Redux;

namespace bravarex.Core.Common
{
    // A class that can be used to access the current room details via 
    // an observable.
    class CurrentRoomDetailProvider : ICurrentRoomDetailProvider
    {
        private readonly ILog log;
        private readonly IDisposable storeWatcher;
        private readonly ILocalisedTextProvider textProvider;

        /// <summary>
        /// Written only from OnRoomDetailsChanged and exposed through CurrentRoomId, so subscribers
        /// read it but can't push into it.
        /// </summary>
        private readonly BehaviorSubject<string> observableCurrentRoomId;
        private readonly BehaviorSubject<string> observableCurrentRoomName;

        public CurrentRoomDetailProvider(IStore<AppState> store, ILog log, ILocalisedTextProvider textProvider)
        {
            this.log = log;
            this.textProvider = textProvider;

            observableCurrentRoomId = new BehaviorSubject<string>(string.Empty);
            observableCurrentRoomName = new BehaviorSubject<string>(string.Empty);

            var comparer = new Comparer();

            // Only the room id, the cached room's name, its grouping state and its discovery
            // state reach OnRoomDetailsChanged, so unrelated store changes don't republish.
            storeWatcher = store.DistinctUntilChanged(state => new StateWeAreInterestedIn(state), comparer).Subscribe(OnRoomDetailsChanged);
        }


        public IObservable<string> CurrentRoomId => observableCurrentRoomId;
        public IObservable<string> CurrentRoomName => observableCurrentRoomName;

        /// <summary>
        /// The id is published before the name, so an id subscriber can briefly see a new id while
        /// the name still holds the previous room's value.
        /// </summary>
        private void OnRoomDetailsChanged(AppState state)
        {
            try
            {
                // First handle room id, and signal that
                string roomId = state.House.CurrentRoom;

                observableCurrentRoomId.OnNext(roomId);

                // Now handle room name
                string roomName;
                RoomState currentRoomViewModel = null;

                // The null or empty check and the key check keep the lookup from failing when no
                // room is selected or the room isn't cached yet.
                if (!string.IsNullOrEmpty(roomId) && state.House.RoomCache.ContainsKey(roomId))
                {
                    currentRoomViewModel = state.House.RoomCache[roomId];
                }

                // A room that is cached but not Available shows the waiting text, the same as a
                // missing room.
                if (currentRoomViewModel == null || currentRoomViewModel.DiscoveryState != ERoomDiscoveryState.Available)
                {
                    // Set an empty room title if we don't have a valid model
                    roomName = textProvider.Text("House.Waiting.Text", "Waiting for room...");
                }
                else
                {
                    // Room name depends on whether we're grouped or not, so use
                    // our existing converter to work this out.
                    var wrapper = new GroupingInfoWrapper(currentRoomViewModel);
                    roomName = RoomNameValueConverter.ConvertUnboxed(currentRoomViewModel.Name, true, wrapper, textProvider);
                }

                observableCurrentRoomName.OnNext(roomName);
            }
            catch (Exception e)
            {
                log.With("CurrentRoomDetailProvider", "OnRoomDetailsChanged").Write("Subscriptiont failed", e);
            }
        }

        /// <summary>
        /// Adapts a RoomState to the interface the room name converter expects. Each property reads
        /// through to the wrapped state on every access rather than copying it.
        /// </summary>
        private class GroupingInfoWrapper : IGroupingInfoViewModel
        {
            private readonly RoomState roomState;

            public GroupingInfoWrapper(RoomState roomState)
            {
                this.roomState = roomState;
            }

            public string RoomId => roomState.Id;
            public string RoomName => roomState.Name;
            public uint NumberOfListeners => roomState.GroupingState.NumberOfListeners;
            public bool IsStream => roomState.GroupingState.IsStream;
            public bool IsGroupMaster => roomState.GroupingState.IsGroupMaster;
            public bool IsGroupedStream => roomState.GroupingState.IsGroupedStream;
            public string SenderRoomId => roomState.GroupingState.SenderRoomId;
            public bool IsStaticZone => roomState.GroupingState.IsStaticZone;
            public bool IsZoneOfGroupedStream => roomState.GroupingState.IsZoneOfGroupedStream;

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        }

        private class StateWeAreInterestedIn
        {
            public StateWeAreInterestedIn(AppState state)
            {
                CurrentRoomId = state.House.CurrentRoom;

                // When the room is missing, the discovery state stays null, so a later Available
                // room still compares as changed.
                if (!string.IsNullOrEmpty(CurrentRoomId) && state.House.RoomCache.TryGetValue(CurrentRoomId, out var currentRoom))
                {
                    CurrentRoomName = currentRoom.Name;
                    CurrentRoomGroupingState = currentRoom.GroupingState;
                    CurrentRoomDiscoveryState = currentRoom.DiscoveryState;
                }
                else
                {
                    CurrentRoomName = string.Empty;
                    CurrentRoomGroupingState = null;
                }
            }

            public string CurrentRoomId { get; }
            public string CurrentRoomName { get; }
            public SelectedRoom.Store.RoomGroupingState CurrentRoomGroupingState { get; }
            public ERoomDiscoveryState? CurrentRoomDiscoveryState { get; }
        }

        private class Comparer : IEqualityComparer<StateWeAreInterestedIn>
        {
            public bool Equals(StateWeAreInterestedIn x, StateWeAreInterestedIn y)
            {
                return x.CurrentRoomId == y.CurrentRoomId &&
                       x.CurrentRoomName == y.CurrentRoomName &&
                       x.CurrentRoomDiscoveryState == y.CurrentRoomDiscoveryState &&
                       x.CurrentRoomGroupingState == y.CurrentRoomGroupingState;
            }

            /// <summary>
            /// Equal snapshots give equal hashes, because every field summed here is also compared
            /// in Equals.
            /// </summary>
            public int GetHashCode(StateWeAreInterestedIn obj) => obj.CurrentRoomId.GetHashCode() + obj.CurrentRoomName.GetHashCode() + obj.CurrentRoomGroupingState.GetHashCode();
        }

        /// <summary>
        /// The store watcher is disposed first so that no further state reaches OnNext on subjects
        /// that are already disposed.
        /// </summary>
        public void Dispose()
        {
            storeWatcher.Dispose();

            observableCurrentRoomId.Dispose();
            observableCurrentRoomName.Dispose();

            GC.SuppressFinalize(this);
        }
    }
}
