/*
 * Publishes one room's grouping flags to the store whenever its zone sender, zone receiver, static
 * zone receivers or the two subjects fed with the sender room and its listeners change. The five
 * sources are merged with CombineLatest, so nothing is published until every one of them has
 * produced at least one value. After that, any single change rebuilds the grouping state from the
 * room and dispatches it twice: once for the selected room and once into the house-wide map keyed
 * by room id.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Reactive.Linq;

using Redux;

using CyreTro.Os.App;
using bravarex.Core.SelectedRoom.Store;
using Core.Common.Support.Store;
using CyreTro.Os.App.Support.Extensions;
using bravarex.Core.House.Store;

namespace bravarex.Core.House.Watchers
{
    public partial class GroupingInfoWatcher : AsyncDispatchWatcher
    {
        /// <summary>
        /// Holds both constructor subscriptions so that Dispose can release them together.
        /// </summary>
        readonly CompositeDisposable subscriptions;

        readonly IStandardRoom room;

        /// <summary>
        /// These two subjects are inputs to the CombineLatest below; until each has been pushed a
        /// value, UpdateGroupingState never runs.
        /// </summary>
        readonly Subject<IStandardRoom> observableZoneSenderRoom;
        readonly Subject<IEnumerable<IStandardRoom>> observableZoneSenderListeners;
        IDisposable zoneSenderListenerWatcher;

        public GroupingInfoWatcher(IStandardRoom room, IStore<AppState> store) : base(store)
        {
            this.room = room;
            subscriptions = new CompositeDisposable();

            observableZoneSenderRoom = new Subject<IStandardRoom>();
            observableZoneSenderListeners = new Subject<IEnumerable<IStandardRoom>>();

            var subscription =
                room.ZoneSender.ToObservable()
                    .Subscribe(aha);
            subscriptions.Add(subscription);

            var obsZoneSender = room.ZoneSender.ToObservable();
            var obsZoneReceiver = room.ZoneReceiver.ToObservable();
            var obsStaticZoneReceivers = room.StaticZoneReceivers.ToObservable();

            var disposable = obsZoneSender
                    .CombineLatest(obsZoneReceiver, obsStaticZoneReceivers, observableZoneSenderRoom, observableZoneSenderListeners,
                    (zs, zr, szr, zsr, zsl) => new State
                    {
                        ZoneSender = zs,
                        ZoneReceiver = zr,
                        StaticZoneRecievers = szr,
                        ZoneSenderRoom = zsr,
                        ZoneSenderListeners = zsl
                    })
                    .Subscribe(UpdateGroupingState);
            subscriptions.Add(disposable);
        }

        /// <summary>
        /// The State argument only triggers the update. Every flag is read fresh from the room, so
        /// a change on any source republishes the whole grouping state.
        /// </summary>
        void UpdateGroupingState(State state)
        {
            var isStream = room.IsStream();
            var isGroupedStream = room.IsGroupedStream();
            var isZoneOfGroupedStream = room.IsZoneOfGroupedStream();
            var isGroupMaster = room.IsGroupMaster();
            // A negative count is clamped to 0 before the uint cast. Without the clamp, -1 would
            // wrap to 4294967295.
            var numNonStreamListeners = (uint)Math.Max(0, room.NumberOfNonStreamListeners());
            var senderRoomId = room.SenderRoomId();
            var isStaticZone = room.IsStaticZone();

            var groupingState = new RoomGroupingState(isStream, isGroupedStream, isZoneOfGroupedStream,
                isGroupMaster, numNonStreamListeners, senderRoomId, isStaticZone);
            Dispatch(new SelectedRoomSetGroupingState(room.Id, groupingState));
            Dispatch(new SetRoomGroupingStates(new Dictionary<string, RoomGroupingState>
            {
                {room.Id, groupingState }
            }));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The subscriptions are released before the subjects are disposed, so the pipeline
                // stops reading from the subjects before they are torn down.
                subscriptions.Dispose();
                zoneSenderListenerWatcher?.Dispose();
                // This is nulled so that a repeated Dispose skips the watcher.
                zoneSenderListenerWatcher = null;
                observableZoneSenderRoom.Dispose();
                observableZoneSenderListeners.Dispose();

            }

            base.Dispose(disposing);
        }

        class State
        {
            public IZoneSender ZoneSender { get; set; }
            public IZoneReceiver ZoneReceiver { get; set; }
            public IEnumerable<IStandardRoom> StaticZoneRecievers { get; set; }
            public IStandardRoom ZoneSenderRoom { get; set; }
            public IEnumerable<IStandardRoom> ZoneSenderListeners { get; set; }
        }
    }
}
