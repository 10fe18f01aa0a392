/*
 * Maintains an alphabetically ordered list of the other rooms that could currently be added as
 * listeners to this room's zone sender. Watchers on this room's receiver, on its sender's
 * listeners and add-limit flag, and on every other room's receiver feed shared fields. Each
 * relevant change calls Refresh, which recomputes the candidate set and adds or removes entries to
 * match it. Dispose releases all of these watchers before the base list is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Os.App
{
    public class ZoneList : WatchableOrdered<IStandardRoom>
    {
        public ZoneList(IWatchableThread thread, IStandardRoom room, IWatchableOrdered<IStandardRoom> rooms)
        : base(thread)
    {
            this.room = room;
            this.rooms = rooms;
            this.listeners = Enumerable.Empty<IStandardRoom>();
            this.enabledZoneReceivers = new List<IStandardRoom>();
            receiverWatcher = room
                .ZoneReceiver
                .CreateWatcher(
                    value =>
                    {
                        // The room whose sender this room is receiving from, or null when it
                        // receives from none; Refresh runs only when this actually changes.
                        IStandardRoom receiverSender = value.ZoneSender != null ? value.ZoneSender.Room : null;
                        if (currentSender != receiverSender)
                        {
                            currentSender = receiverSender;
                            Refresh();
                        }
                    });
            senderWatcher = room
                .ZoneSender
                .CreateWatcher(
                    value =>
                    {
                        // Drop the watcher on the previous sender's listeners first, so callbacks
                        // from the old sender stop overwriting the listener set.
                        this.listenersWatcher?.Dispose();

                        this.listenersWatcher =
                       value
                            .Listeners
                            .CreateWatcher(
                                values =>
                                {
                                    listeners = values;
                                    Refresh();
                                });
                        this.canAddListenersWatcher?.Dispose();

                        this.canAddListenersWatcher =
                            value
                                .CanAddListeners
                                .CreateWatcher(
                                    v =>
                                    {
                                        canAddListeners = v;
                                        Refresh();
                                    });
                    });


            this.zoneReceiverWatchers = new List<IDisposable>();
            roomsWatcher = this.rooms.CreateWatcher(values =>
            {
                // Emptying the enabled set and refreshing removes every entry from the list, so
                // rooms no longer in the collection cannot linger; the per-room watchers created
                // below rebuild the set.
                enabledZoneReceivers.Clear();
                Refresh();

                foreach (var disposable in this.zoneReceiverWatchers)
                {
                    disposable.Dispose();
                }

                this.zoneReceiverWatchers.Clear();

                foreach (var r in this.rooms.Values)
                {
                    // This room is skipped, so it never becomes a candidate for its own sender.
                    if (r == room)
                    {
                        continue;
                    }

                    this.zoneReceiverWatchers.Add(r
                    .ZoneReceiver
                    .CreateWatcher(
                        zr =>
                        {
                            // The Contains checks keep the enabled set free of duplicates and
                            // limit Refresh to real enabled/disabled transitions.
                            if (IsEnabled(zr) && !enabledZoneReceivers.Contains(r))
                            {
                                enabledZoneReceivers.Add(r);
                                Refresh();
                            }
                            else if (!IsEnabled(zr) && enabledZoneReceivers.Contains(r))
                            {
                                enabledZoneReceivers.Remove(r);
                                Refresh();
                            }
                        }));
                }
            });
        }

        /// <summary>
        /// A receiver counts only when it is enabled and not static.
        /// </summary>
        private bool IsEnabled(IZoneReceiver zoneReceiver)
        {
            return zoneReceiver.Enabled && !zoneReceiver.IsStatic;
        }

        private void Refresh()
        {
            // the receivers that may be added (this excludes the current sender - a sender cannot listen to itself)
            var receiversToAdd = canAddListeners ? this.enabledZoneReceivers
                .Except(this.listeners)
                .Except(new IStandardRoom[] { this.currentSender }) : Enumerable.Empty<IStandardRoom>(); // if we would exceed limits on listeners, dont add

            // Example: enabled {A,B,C}, listeners {B}, current sender C gives candidates {A}; a
            // list holding {B} gains A and loses B. With canAddListeners false the candidates are
            // empty and every entry is removed.
            var current = Values.ToList();
            var roomsToAdd = receiversToAdd.Except(current);
            var roomsToRemove = current.Except(receiversToAdd);

            foreach (var receiverToAdd in roomsToAdd)
            {
                AddRoom(receiverToAdd);
            }

            foreach (var receiverToRemove in roomsToRemove)
            {
                RemoveRoom(receiverToRemove);
            }
        }

        public override void Dispose()
        {
            // The rooms watcher goes first, because its callback creates per-room receiver
            // watchers that would otherwise be added after the list below is emptied.
            roomsWatcher.Dispose();

            foreach (var disposable in this.zoneReceiverWatchers)
            {
                disposable.Dispose();
            }

            this.zoneReceiverWatchers.Clear();
            receiverWatcher.Dispose();
            senderWatcher.Dispose();
            canAddListenersWatcher?.Dispose();
            canAddListenersWatcher = null;
            listenersWatcher?.Dispose();
            listenersWatcher = null;

            // Shared state is reset so a late Refresh sees no candidates.
            enabledZoneReceivers.Clear();
            listeners = Enumerable.Empty<IStandardRoom>();
            currentSender = null;
            base.Dispose();
        }

        private void AddRoom(IStandardRoom aRoom)
        {
            // Index becomes the number of leading entries whose names do not sort after the new
            // name. With [Bath, Kitchen] and Den, Bath passes and Kitchen breaks, so Den goes in
            // at 1; an equal name goes after its match.
            uint index = 0;
            foreach (var existingRoom in Values)
            {
                if (aRoom.Name.CompareTo(existingRoom.Name) < 0)
                {
                    break;
                }
                ++index;
            }
            Add(aRoom, index);
        }

        private void RemoveRoom(IStandardRoom aRoom)
        {
            Remove(aRoom);
        }

        private readonly IStandardRoom room;
        private readonly IWatchableOrdered<IStandardRoom> rooms;
        private readonly IDisposable roomsWatcher;
        private readonly IDisposable receiverWatcher;
        private readonly IDisposable senderWatcher;
        /// <summary>
        /// Other rooms whose receivers are enabled and not static, kept in the order they became
        /// enabled.
        /// </summary>
        private readonly IList<IStandardRoom> enabledZoneReceivers;
        private IDisposable listenersWatcher;
        private List<IDisposable> zoneReceiverWatchers;
        private IStandardRoom currentSender;
        /// <summary>
        /// Rooms already listening to this room's sender; these are excluded from the candidates.
        /// </summary>
        private IEnumerable<IStandardRoom> listeners;
        private IDisposable canAddListenersWatcher;
        /// <summary>
        /// Latest CanAddListeners value from the sender; while false the list is kept empty.
        /// </summary>
        private bool canAddListeners;
    }
}
