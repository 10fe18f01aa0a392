/*
 * Keeps a shared flag saying whether the house can do multiroom, based on which rooms have an
 * enabled zone receiver and which have an enabled zone sender. The outer watcher follows the
 * house's ordered room list and keeps one ZoneWatcher per room. Each ZoneWatcher reports its
 * room's receiver and sender enable changes through the Add/Remove methods, which update two lists
 * and recompute the flag. Registration with the room list and teardown both run on the house's
 * network thread.
 */
using System;
using System.Collections.Generic;

namespace CyreTro.Os.App
{
    internal class MultiroomWatcher : IOrderedWatcher<IStandardRoom>, IDisposable
    {
        private readonly DisposeHandler iDisposeHandler;
        private readonly IWatchableThread iThread;
        private readonly IDictionary<IStandardRoom, ZoneWatcher> iZoneWatchers;
        private readonly IList<IStandardRoom> iZoneReceivers;
        private readonly IList<IStandardRoom> iZoneSenders;
        private readonly IWatchableOrdered<IStandardRoom> iRooms;
        private readonly Watchable<bool> iHasMultiroom;
        /// <summary>
        /// Set only after the scheduled registration has run, so Dispose calls RemoveWatcher only
        /// for a watcher that was actually added.
        /// </summary>
        private bool iInitialised;

        public MultiroomWatcher(IStandardHouse aHouse, Watchable<bool> aHasMultiroom)
        {
            iDisposeHandler = new DisposeHandler();
            iThread = aHouse.Network;
            iZoneWatchers = new Dictionary<IStandardRoom, ZoneWatcher>();
            iZoneReceivers = new List<IStandardRoom>();
            iZoneSenders = new List<IStandardRoom>();
            iRooms = aHouse.Rooms;
            iHasMultiroom = aHasMultiroom;
            iInitialised = false;
            // Registration is deferred onto the network thread and routed through the dispose
            // handler, so the constructor itself adds no watcher to the room list.
            aHouse.Network.Schedule(() =>
            {
                iDisposeHandler.WhenNotDisposed(() =>
                {
                   iRooms.AddWatcher(this);
                    iInitialised = true;
                });
            });
        }

        public void Dispose()
        {
            iDisposeHandler.Dispose();
            // Removal of the room watcher and disposal of every per-room ZoneWatcher are handed to
            // the same thread that ran the registration.
            iThread.Execute(() =>
            {
                if (iInitialised)
                {
                   iRooms.RemoveWatcher(this);
                }
                foreach (var watcher in iZoneWatchers.Values)
                {
                    watcher.Dispose();
                }
                iZoneWatchers.Clear();
            });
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

        public void OrderedAdd(IStandardRoom aItem, uint aIndex)
        {
            // Dictionary.Add throws if the same room is added twice; the new ZoneWatcher
            // subscribes to the room's receiver and sender in its constructor.
            iZoneWatchers.Add(aItem, new ZoneWatcher(this, aItem));
        }

        public void OrderedMove(IStandardRoom aItem, uint aFrom, uint aTo)
        {
        }

        public void OrderedRemove(IStandardRoom aItem, uint aIndex)
        {
            // The indexer throws if the room was never added; the ZoneWatcher is disposed before
            // its entry is dropped.
            iZoneWatchers[aItem].Dispose();
            iZoneWatchers.Remove(aItem);
        }

        public void AddZoneReceiver(IStandardRoom aRoom)
        {
            iZoneReceivers.Add(aRoom);
            UpdateHasMultiroom();
        }

        public void RemoveZoneReceiver(IStandardRoom aRoom)
        {
            // List.Remove drops only the first matching entry, which pairs with the single Add
            // made when the room became enabled.
            iZoneReceivers.Remove(aRoom);
            UpdateHasMultiroom();
        }

        public void AddZoneSender(IStandardRoom aRoom)
        {
            iZoneSenders.Add(aRoom);
            UpdateHasMultiroom();
        }

        public void RemoveZoneSender(IStandardRoom aRoom)
        {
            iZoneSenders.Remove(aRoom);
            UpdateHasMultiroom();
        }

        private void UpdateHasMultiroom()
        {
            // Starts from "at least one receiver and one sender", then vetoes the case where the
            // only receiver and only sender are the same room, then forces true when the only
            // sender has listeners. Example: room A alone both sends and receives, which gives
            // false, unless A's sender reports HasListeners, which gives true.
            bool hasMultiroom = (iZoneReceivers.Count > 0) && (iZoneSenders.Count > 0);
            if ((iZoneReceivers.Count == 1) && (iZoneSenders.Count == 1) && (iZoneSenders[0] == iZoneReceivers[0]))
            {
                hasMultiroom = false;
            }
            // The count check comes first, so iZoneSenders[0] is read only when exactly one sender
            // exists.
            if ((iZoneSenders.Count == 1) && iZoneSenders[0].ZoneSender.Value.HasListeners.Value)
            {
                hasMultiroom = true;
            }

            iHasMultiroom.Update(hasMultiroom);
        }

        /// <summary>
        /// Links one room to the outer watcher: receiver enabling arrives through the IWatcher
        /// callbacks below, sender enabling through the ZoneSenderEnabledWatcher callbacks, and
        /// both end up in the outer lists.
        /// </summary>
        private class ZoneWatcher : IWatcher<IZoneReceiver>, IDisposable
        {
            private readonly DisposeHandler iDisposeHandler;
            private readonly MultiroomWatcher iWatcher;
            private readonly IStandardRoom iRoom;
            private readonly ZoneSenderEnabledWatcher senderEnabledWatcher;

            public ZoneWatcher(MultiroomWatcher aWatcher, IStandardRoom aRoom)
            {
                iDisposeHandler = new DisposeHandler();
                iWatcher = aWatcher;
                iRoom = aRoom;
                iRoom.ZoneReceiver.AddWatcher(this);
                senderEnabledWatcher = new ZoneSenderEnabledWatcher(iRoom.ZoneSender
                                                                    , (sender) => iWatcher.AddZoneSender(sender.Room)
                                                                    , (sender) => iWatcher.RemoveZoneSender(sender.Room));
            }

            public void Dispose()
            {
                iDisposeHandler.Dispose();
                senderEnabledWatcher.Dispose();
                iRoom.ZoneReceiver.RemoveWatcher(this);
            }

            public void ItemOpen(string aId, IZoneReceiver aValue)
            {
                if (aValue.Enabled)
                {
                    iWatcher.AddZoneReceiver(iRoom);
                }
            }

            public void ItemUpdate(string aId, IZoneReceiver aValue, IZoneReceiver aPrevious)
            {
                // Acts only when Enabled changes, so repeated updates with the same state never
                // add the room to the receiver list twice.
                if (aPrevious.Enabled && !aValue.Enabled)
                {
                    iWatcher.RemoveZoneReceiver(iRoom);
                }
                if (aValue.Enabled && !aPrevious.Enabled)
                {
                    iWatcher.AddZoneReceiver(iRoom);
                }
            }

            public void ItemClose(string aId, IZoneReceiver aValue)
            {
                // Withdraws the room only if it was counted as enabled, keeping each Add paired
                // with one Remove.
                if (aValue.Enabled)
                {
                    iWatcher.RemoveZoneReceiver(iRoom);
                }
            }
        }
    }
}
