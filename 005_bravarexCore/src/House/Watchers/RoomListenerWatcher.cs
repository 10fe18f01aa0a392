/*
 * Tracks the listening state of one room by watching its standby value, its zone receiver and an
 * ordered list of static zone receivers, and folds each change into an immutable
 * ListeningRoomState. Every handler builds a new state from the previous one plus the changed
 * fields and assigns it through ListenerState, which raises OnListenerStateChanged. Watchers are
 * registered in the constructor and removed in Dispose. RoomSenderWatcher separately subscribes to
 * a room's zone sender and dispatches whether a sender is present.
 */
using CyreTro.Os.App;
using CyreTro.Os.App.Support.Extensions;
using Redux;
using System;
using System.Linq;

namespace bravarex.Core.House.Watchers
{
    /// <summary>
    /// Standby and zone receiver arrive as single watched items, while static zone receivers arrive
    /// as an ordered collection whose adds and removes are counted.
    /// </summary>
    internal class RoomListenerWatcher : IDisposable, IWatcher<EStandby>, IWatcher<IZoneReceiver>, IOrderedWatcher<IStandardRoom>
    {
        private readonly IWatchable<EStandby> watchableStandby;
        private readonly IWatchable<IZoneReceiver> watchableZoneReceiver;
        private readonly IWatchableOrdered<IStandardRoom> watchableStaticZoneReceivers;

        private House.Store.ListeningRoomState state;
        /// <summary>
        /// Raised by OrderedAdd and lowered by OrderedRemove; only whether it is above zero is
        /// used.
        /// </summary>
        private int staticZoneReceiverCount;

        public RoomListenerWatcher(
            string roomId,
            string roomName,
            IWatchable<EStandby> watchableStandby,
            IWatchable<IZoneReceiver> watchableZoneReceiver,
            IWatchableOrdered<IStandardRoom> watchableStaticZoneReceivers)
        {
            this.watchableStandby = watchableStandby;
            this.watchableZoneReceiver = watchableZoneReceiver;
            this.watchableStaticZoneReceivers = watchableStaticZoneReceivers;
            this.staticZoneReceiverCount = 0;
            // Starts with the default standby, not static, and an empty grouping state until the
            // watchables report values.
            this.state = new House.Store.ListeningRoomState(roomId, roomName, default(EStandby), false, new SelectedRoom.Store.RoomGroupingState());
            // Registration comes after the state is built, so any value a watchable reports at
            // registration finds a state to copy from.
            this.watchableStandby.AddWatcher(this);
            this.watchableZoneReceiver.AddWatcher(this);
            this.watchableStaticZoneReceivers.AddWatcher(this);
        }

        public House.Store.ListeningRoomState ListenerState
        {
            get
            {
                return this.state;
            }

            // Every assignment raises the event, even if the new state holds the same values as
            // the old one.
            private set
            {
                this.state = value;
                this.OnListenerStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler OnListenerStateChanged;

        public void ItemOpen(string id, EStandby value)
        {
            this.OnStandbyChanged(value);
        }

        public void ItemUpdate(string id, EStandby newValue, EStandby previousValue)
        {
            this.OnStandbyChanged(newValue);
        }

        /// <summary>
        /// Closing keeps the last standby value in the state.
        /// </summary>
        public void ItemClose(string id, EStandby value)
        {
        }

        public void ItemOpen(string id, IZoneReceiver value)
        {
            this.OnZoneReceiverChanged(value);
        }

        public void ItemUpdate(string id, IZoneReceiver newValue, IZoneReceiver previousValue)
        {
            this.OnZoneReceiverChanged(newValue);
        }

        public void ItemClose(string id, IZoneReceiver value)
        {
        }

        public void OrderedOpen()
        {
        }

        public void OrderedInitialised()
        {
        }

        public void OrderedClose()
        {
        }

        /// <summary>
        /// Only the count of static receivers matters, so position changes need no handling.
        /// </summary>
        public void OrderedMove(IStandardRoom value, uint from, uint to)
        {
        }

        public void OrderedAdd(IStandardRoom value, uint index)
        {
            this.staticZoneReceiverCount++;
            this.OnStaticZoneReceiverCountChanged();
        }

        public void OrderedRemove(IStandardRoom value, uint index)
        {
            this.staticZoneReceiverCount--;
            this.OnStaticZoneReceiverCountChanged();
        }

        private void OnStandbyChanged(EStandby standby)
        {
            this.ListenerState = new House.Store.ListeningRoomState(
                this.ListenerState.Id,
                this.ListenerState.Name,
                standby,
                this.ListenerState.IsStaticZoneReceiver,
                this.ListenerState.RoomGroupingInfo);
        }

        /// <summary>
        /// Replaces the grouping info wholesale. Only IsStream is kept; group master is reset to
        /// false, the listener count to 0, and the other fields come from this receiver.
        /// </summary>
        private void OnZoneReceiverChanged(IZoneReceiver zoneReceiver)
        {
            var isStaticZoneReceiver = zoneReceiver.IsStatic;
            // Reads the static-receiver list directly rather than staticZoneReceiverCount.
            var isZoneOfGroupedStream = zoneReceiver.ZoneSender != null &&
                this.watchableStaticZoneReceivers.Values.Any();
            var isZoneOfGroupedSender = zoneReceiver.ZoneSender?.Room?.IsGroupedStream() == true && isStaticZoneReceiver;
            // A missing sender or sender room gives an empty id rather than null.
            var senderRoomId = zoneReceiver.ZoneSender?.Room?.Id ?? string.Empty;

            this.ListenerState = new House.Store.ListeningRoomState(
                this.ListenerState.Id,
                this.ListenerState.Name,
                this.ListenerState.Standby,
                isStaticZoneReceiver,
                new SelectedRoom.Store.RoomGroupingState(
                    this.ListenerState.RoomGroupingInfo.IsStream,
                    isZoneOfGroupedStream,
                    isZoneOfGroupedSender,
                    false,
                    0,
                    senderRoomId,
                    isStaticZoneReceiver));
        }

        /// <summary>
        /// Example: the first OrderedAdd takes the count from 0 to 1, making the first flag true.
        /// The second flag is true only if the current zone receiver has a sender. Removing that
        /// receiver takes both back to false. All other grouping fields are copied over.
        /// </summary>
        private void OnStaticZoneReceiverCountChanged()
        {
            var isStatic = this.staticZoneReceiverCount > 0;
            // The null-conditionals make this false while no zone receiver value is known.
            var isSender = isStatic && this.watchableZoneReceiver?.Value?.ZoneSender != null;

            this.ListenerState = new House.Store.ListeningRoomState(
                this.ListenerState.Id,
                this.ListenerState.Name,
                this.ListenerState.Standby,
                this.ListenerState.IsStaticZoneReceiver,
                new SelectedRoom.Store.RoomGroupingState(
                    isStatic,
                    isSender,
                    this.ListenerState.RoomGroupingInfo.IsZoneOfGroupedStream,
                    this.ListenerState.RoomGroupingInfo.IsGroupMaster,
                    this.ListenerState.RoomGroupingInfo.NumberOfListeners,
                    this.ListenerState.RoomGroupingInfo.SenderRoomId,
                    this.ListenerState.RoomGroupingInfo.IsStaticZone));
        }

        /// <summary>
        /// Unregisters from all three watchables, in reverse order of registration.
        /// </summary>
        public void Dispose()
        {
            this.watchableStaticZoneReceivers.RemoveWatcher(this);
            this.watchableZoneReceiver.RemoveWatcher(this);
            this.watchableStandby.RemoveWatcher(this);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Dispatches SetRoomSenderEnabled for the given room id each time the room's zone sender
    /// observable emits. The value is true when that sender's Sender is non-null.
    /// </summary>
    public class RoomSenderWatcher : global::Core.Common.Support.Store.AsyncDispatchWatcher
    {
        private readonly IDisposable watcher;

        public RoomSenderWatcher(string roomId, IStandardRoom room, IStore<AppState> store) : base(store)
        {
            // Each emitted value must be non-null, since its Sender is read directly. The
            // subscription is kept so Dispose can end it.
            watcher = room.ZoneSender.ToObservable().Subscribe(sender =>
            {
                Dispatch(new House.Store.SetRoomSenderEnabled(
                    roomId,
                    sender.Sender != null));
            });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the subscription is released here; base disposal runs in both cases.
                watcher.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
