/*
 * Bridges the room cache to the Redux app store and passes room commands to individual room
 * objects. System changes (Discovered, Undiscovered) create or dispose IRoom objects in a local
 * cache keyed by id and dispatch cache actions. Room changes (Add, Remove) then dispatch list
 * membership for rooms that must already be in that cache. Each command looks up its room, either
 * by the given id or by the store's current room, and shows a localised error notification if the
 * room is absent. A moderator, signalled at construction and on every device report, dispatches a
 * discovery-fired action and an analytics event with the room count when it fires.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Core.Common;
using Core.Common.Notifications;
using bravarex.Core.Common;
using bravarex.Core.House.Store;
using bravarex.Core.Support.Analytics;
using Linn.Ticketing.Interfaces;
using MvvmCross;
using CyreTro.Os.App;
using Redux;

namespace bravarex.Core.House
{
    internal class RoomsManager : IRoomsManager, IDisposable
    {
        /// <summary>
        /// 30 * 1000 = 30000; the default value for the moderator's timeout.
        /// </summary>
        const uint kModeratorTimeout = 30 * 1000;

        readonly meldaTo.ILog log;
        readonly IWatchableThread thread;
        readonly IDisposable roomChangeSubscription;
        readonly IDisposable systemChangeSubscription;
        readonly IStandardRoomCache standardRoomCache;
        readonly ILocalisedTextProvider textProvider;
        readonly Func<IStandardRoom, IRoom> roomFactory;
        /// <summary>
        /// Holds the IRoom for every discovered room, including ones taken out of the room list but
        /// not yet undiscovered.
        /// </summary>
        readonly Dictionary<string, IRoom> roomCache;
        readonly INotificationManager notificationManager;
        readonly IModerator moderator;
        /// <summary>
        /// When true, the first room added while the store has no current room becomes the current
        /// room.
        /// </summary>
        readonly bool shouldAutoSelectFirstRoomWhenEmpty;

        /// <summary>
        /// Set by Dispose and checked inside the group lambdas scheduled on the thread, which may
        /// run after disposal.
        /// </summary>
        bool disposed;

        public RoomsManager
        (
            Func<IStandardRoom, IRoom> roomFactory,
            IWatchableThread thread,
            meldaTo.ILog log,
            IStandardRoomCache standardRoomCache,
            INotificationManager notificationManager,
            ILocalisedTextProvider textProvider,
            bool shouldAutoSelectFirstRoomWhenEmpty = false,
            uint moderationTimeout = kModeratorTimeout)
        {
            this.log = log.With("bravarex.Core", nameof(RoomsManager));
            this.thread = thread;
            this.roomFactory = roomFactory;
            this.notificationManager = notificationManager;
            this.textProvider = textProvider;
            this.shouldAutoSelectFirstRoomWhenEmpty = shouldAutoSelectFirstRoomWhenEmpty;

            this.moderator = new ModeratorWaitUntilQuiet(moderationTimeout, OnModeratorFired);
            // Signalled once here, so the moderator can fire even if OnDeviceReported is never
            // called.
            this.moderator.Signal();

            this.roomCache = new Dictionary<string, IRoom>();

            this.standardRoomCache = standardRoomCache;
            // Both subscriptions are held so that Dispose can end them. Both handlers catch and
            // log their own exceptions, so one bad change does not stop the stream.
            roomChangeSubscription =
                this.standardRoomCache.WhenRoomChangeOccurs
                    .Subscribe(WhenRoomChangeOccurs);
            systemChangeSubscription =
                this.standardRoomCache.WhenSystemChangeOccurs
                    .Subscribe(WhenSystemChangeOccurs);
        }

        public void OnDeviceReported()
        {
            moderator.Signal();
        }


        /// <summary>
        /// Handles only Discovered and Undiscovered; any other change type on this stream is
        /// ignored.
        /// </summary>
        void WhenSystemChangeOccurs(RoomChange change)
        {
            try
            {
                switch (change.ChangeType)
                {
                    case ERoomChangeType.Discovered:
                        WhenRoomDiscovered(change);
                        break;
                    case ERoomChangeType.Undiscovered:
                        WhenRoomUndiscovered(change);
                        break;
                }
            }
            catch (Exception e)
            {
                log?.With(nameof(RoomsManager), nameof(WhenSystemChangeOccurs)).Write("Failed to process system change", e);
            }
        }

        void WhenRoomChangeOccurs(RoomChange change)
        {
            try
            {
                // Handles only Add and Remove; any other change type on this stream is ignored.
                switch (change.ChangeType)
                {
                    case ERoomChangeType.Add:
                        WhenRoomAdded(change);
                        break;
                    case ERoomChangeType.Remove:
                        WhenRoomRemoved(change);
                        break;
                }
            }
            catch (Exception e)
            {
                this.log.With(nameof(RoomsManager), nameof(WhenRoomChangeOccurs)).Write("Failed to process room change.", e);
            }
        }

        void WhenRoomDiscovered(RoomChange change)
        {
            // A duplicate room id makes roomCache.Add throw; the exception is logged by
            // WhenSystemChangeOccurs, and the room just built is never cached or initialised.
            var roomDiscovered = roomFactory(change.Room);

            roomCache.Add(roomDiscovered.Id, roomDiscovered);

            var store = Mvx.IoCProvider.Resolve<IStore<AppState>>();
            // The room's details reach the store before Init is called.
            store.Dispatch(new RoomAddToCache(roomDiscovered.Id, roomDiscovered.Name, roomDiscovered.Location,
                roomDiscovered.ProductImage, roomDiscovered.ProductHiresImage, roomDiscovered.Udn, roomDiscovered.ModelName));

            roomDiscovered.Init();

            // The store may already name this room as current before it is discovered; in that
            // case the room is selected as soon as it appears.
            var currentRoomId = store.GetState().House.CurrentRoom;
            if (currentRoomId != null &&
                roomDiscovered.Id == currentRoomId)
            {
                roomDiscovered.OnRoomSelected();
            }
        }

        void WhenRoomUndiscovered(RoomChange change)
        {
            var roomId = change.RoomId;
            // Throws KeyNotFoundException for an id that was never discovered; the caller catches
            // and logs it.
            var roomUndiscovered = roomCache[roomId];

            roomCache.Remove(roomId);

            var store = Mvx.IoCProvider.Resolve<IStore<AppState>>();
            store.Dispatch(new RoomRemoveFromCache(roomUndiscovered.Id));

            // The room is disposed only after it has left the cache and the store.
            roomUndiscovered.Dispose();
        }

        void WhenRoomAdded(RoomChange change)
        {
            var roomId = change.RoomId;
            // Add depends on an earlier Discovered for the same id; otherwise the lookup throws
            // and the change is logged and dropped.
            var roomAdded = roomCache[roomId];
            roomAdded.RefreshAvailability();

            var store = Mvx.IoCProvider.Resolve<IStore<AppState>>();
            store.Dispatch(new RoomAdd((int)change.Index, roomAdded.Id, roomAdded.Udn.Keys));

            // Example: with the flag set and CurrentRoom null, the first Add dispatches
            // HouseSetCurrentRoom with that room's id; later Adds find a current room and change
            // nothing.
            if (string.IsNullOrEmpty(store.GetState().House.CurrentRoom) && shouldAutoSelectFirstRoomWhenEmpty)
            {
                store.Dispatch(new HouseSetCurrentRoom(roomAdded.Id));
            }
        }

        void WhenRoomRemoved(RoomChange change)
        {
            var roomId = change.RoomId;
            // The room stays in roomCache and is not disposed; only WhenRoomUndiscovered does
            // that.
            var roomRemoved = roomCache[roomId];

            var store = Mvx.IoCProvider.Resolve<IStore<AppState>>();
            store.Dispatch(new RoomRemove(roomRemoved.Id));
        }

        /// <summary>
        /// Applies standby to every cached room, including rooms not currently in the room list.
        /// </summary>
        public void SetStandby(bool standby)
        {
            foreach (var room in roomCache.Values)
            {
                room.SetStandby(standby);
            }
        }

        public void SetCurrentRoom(string newRoomId, string oldRoomId)
        {
            // Must be called on the watchable thread.
            thread.Assert();

            // A blank old id, or one no longer cached, skips deselection without any error.
            if(!string.IsNullOrWhiteSpace(oldRoomId) && roomCache.ContainsKey(oldRoomId))
            {
                roomCache[oldRoomId].OnRoomDeselected();
            }

            // newRoomId must not be null, because Dictionary.ContainsKey throws on a null key.
            if (roomCache.ContainsKey(newRoomId))
            {
                roomCache[newRoomId].OnRoomSelected();
            }
            else
            {
                this.log.With(nameof(RoomsManager), nameof(SetCurrentRoom))
                    .Write($"Failed to set current room as it wasn't present in our room cache.");

                var notification = new NotificationBuilder(
                        sender: this,
                        text: this.textProvider.Text("Room.Error.SetCurrentRoom", "Failed to select room."),
                        storeGetter: Mvx.IoCProvider.Resolve<IStore>,
                        priority: ENotificationPriority.Error,
                        options: ENotificationOptions.None
                    ).Build();

                this.notificationManager.ShowNotification(notification);
            }
        }

        public void SetStandby(string roomId, bool standby)
        {
            InvokeActionOnRoomIfPresent(roomId, r => r.SetStandby(standby), "Room.Error.Standby", "Failed to set standby");
        }

        public void SetMasterMute(string roomId, bool mute)
        {
            InvokeActionOnRoomIfPresent(roomId, r => r.SetMasterMute(mute), "Room.Error.MasterMute", "Failed to set Master Mute");
        }

        public void SetMasterVolume(string roomId, uint volume)
        {
            InvokeActionOnRoomIfPresent(roomId, r => r.SetMasterVolume(volume), "Room.Error.MasterVolume", "Failed to set Master Volume");
        }

        public void MasterVolumeInc(string roomId)
        {
            InvokeActionOnRoomIfPresent(roomId, r => r.MasterVolumeInc(), "Room.Error.MasterVolumeInc", "Failed to increase master volume");
        }

        public void MasterVolumeDec(string roomId)
        {
            InvokeActionOnRoomIfPresent(roomId, r => r.MasterVolumeDec(), "Room.Error.MasterVolumeDec", "Failed to decrease master volume");
        }

        public void SetMute(string roomId, bool mute)
        {
            // The command goes to the store's current room, and roomId is passed on for the room
            // to act on; the same applies to VolumeInc, VolumeDec and the PlayNow, PlayNext,
            // PlayLater and PlayFromHere methods.
            InvokeActionOnRoomIfPresent(GetCurrentlySubscribedRoomId(), r => r.SetMute(roomId, mute), "Room.Error.Mute", "Failed to set mute");
        }

        public void SetVolume(string roomId, uint volume)
        {
            InvokeActionOnRoomIfPresent(GetCurrentlySubscribedRoomId(), r => r.SetVolume(roomId, volume), "Room.Error.Volume", "Failed to set volume");
        }

        public void Seek(string roomId, uint seconds)
        {
            InvokeActionOnRoomIfPresent(roomId, r => r.Seek(seconds), "Room.Error.Seek", "Failed to seek");
        }

        public void VolumeInc(string roomId)
        {
            InvokeActionOnRoomIfPresent(GetCurrentlySubscribedRoomId(), r => r.VolumeInc(roomId), "Room.Error.VolumeInc", "Failed to increase volume");
        }

        public void VolumeDec(string roomId)
        {
            InvokeActionOnRoomIfPresent(GetCurrentlySubscribedRoomId(), r => r.VolumeDec(roomId), "Room.Error.VolumeDec", "Failed to decrease volume");
        }

        public void AddToGroup(string roomId, string addRoomId)
        {
            // Grouping looks rooms up in the standard room cache, not roomCache, and runs later on
            // the thread; a missing room or a disposed manager ends the call quietly with no
            // notification.
            thread.Schedule(() =>
            {
                var room = standardRoomCache.GetRoomById(roomId);
                var roomToAdd = standardRoomCache.GetRoomById(addRoomId);

                var hasFoundRoom = room != null;
                var hasFoundRoomToAdd = roomToAdd != null;

                if (disposed || hasFoundRoom == false || hasFoundRoomToAdd == false)
                    return;

                // roomToAdd is grouped with room, not the other way round.
                roomToAdd.GroupWith(room);
            });
        }

        public void RemoveFromGroup(string roomId)
        {
            thread.Schedule(() =>
            {
                var room = standardRoomCache.GetRoomById(roomId);
                if(!disposed && room != null)
                    room.UnGroup();
            });
        }

        public void Play(string roomId, string sourceId)
        {
            InvokeActionOnRoomIfPresent(roomId, r => r.Play(sourceId), "Room.Error.Play", "Failed to play");
        }

        public void Play(string roomId)
        {
            InvokeActionOnRoomIfPresent(roomId, r => r.Play(), "Room.Error.Play", "Failed to play");
        }

        public void Pause(string roomId)
        {
            InvokeActionOnRoomIfPresent(roomId, r => r.Pause(), "Room.Error.Pause", "Failed to pause");
        }

        public void Stop(string roomId)
        {
            InvokeActionOnRoomIfPresent(roomId, r => r.Stop(), "Room.Error.Stop", "Failed to stop");
        }

        public void Next(string roomId)
        {
            InvokeActionOnRoomIfPresent(roomId, r => r.Next(), "Room.Error.Next", "Failed to move to next item");
        }

        public void Previous(string roomId)
        {
            InvokeActionOnRoomIfPresent(roomId, r => r.Previous(), "Room.Error.Prev", "Failed to move to the previous item");
        }

        public void PlayNow(ETargetSource source, IEnumerable<IMediaDatum> datums)
        {
            InvokeActionOnRoomIfPresent(GetCurrentlySubscribedRoomId(), r => r.PlayNow(source, datums), "Room.Error.Play", "Failed to play");
        }

        public void PlayNext(ETargetSource source, IEnumerable<IMediaDatum> datums)
        {
            InvokeActionOnRoomIfPresent(GetCurrentlySubscribedRoomId(), r => r.PlayNext(source, datums), "Room.Error.Play", "Failed to play");
        }

        public void PlayLater(ETargetSource source, IEnumerable<IMediaDatum> datums)
        {
            InvokeActionOnRoomIfPresent(GetCurrentlySubscribedRoomId(), r => r.PlayLater(source, datums), "Room.Error.Play", "Failed to play");
        }

        public void PlayFromHere(ETargetSource source, IEnumerable<IMediaDatum> datums, IMediaDatum datumToPlayFrom)
        {
            InvokeActionOnRoomIfPresent(GetCurrentlySubscribedRoomId(), r => r.PlayFromHere(source, datums, datumToPlayFrom), "Room.Error.Play", "Failed to play");
        }

        public void AttachDsLog(ITicketSubmission result, string endpoint)
        {
            var currentRoomId = GetCurrentlySubscribedRoomId();
            // With no current room it does nothing; an uncached current room is only logged.
            if (!string.IsNullOrEmpty(currentRoomId))
            {
                if (roomCache.ContainsKey(currentRoomId))
                {
                    roomCache[currentRoomId].AttachDsLog(result, endpoint);
                    return;
                }
                log.Write(currentRoomId + " not found in room cache - not attaching DSM log to ticket " + result.TicketId);
            }
        }

        /// <summary>
        /// The callback given to the moderator; it reports the number of rooms cached when it
        /// fires.
        /// </summary>
        internal void OnModeratorFired()
        {
            var store = Mvx.IoCProvider.Resolve<IStore<AppState>>();
            store.Dispatch(new RoomDiscoveryModeratorFired());

            var trackEventData = new Dictionary<string, string>()
                {
                    { "NumberOfRooms", roomCache.Count.ToString() },
                };
            store.Dispatch(new TrackEvent("Room", trackEventData));
        }

        void InvokeActionOnRoomIfPresent(string roomId, Action<IRoom> onPresentAction, string failureMessageKey, string failureMesageFallback)
        {
            // A null id, as GetCurrentlySubscribedRoomId gives when no room is current, is treated
            // as a missing room rather than throwing.
            if (roomId != null && roomCache.TryGetValue(roomId, out var room))
            {
                onPresentAction(room);
            }
            else
            {
                var notification = new NotificationBuilder(
                        sender: this,
                        text: this.textProvider.Text(failureMessageKey, failureMesageFallback),
                        storeGetter: () => Mvx.IoCProvider.Resolve<IStore<AppState>>(),
                        priority: ENotificationPriority.Error,
                        options: ENotificationOptions.None
                    ).Build();

                this.notificationManager.ShowNotification(notification);
            }
        }

        /// <summary>
        /// Reads the current room from the store on each call, so commands follow the latest
        /// selection.
        /// </summary>
        static string GetCurrentlySubscribedRoomId()
        {
            return Mvx.IoCProvider.Resolve<IStore<AppState>>().GetState().House.CurrentRoom;
        }

        #region Implementation of the IDisposable pattern

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Set first, so any group lambda that runs after this point returns without
                // acting.
                disposed = true;

                // Ending the subscriptions before disposing rooms stops new changes from adding
                // rooms while the cache is being disposed.
                this.roomChangeSubscription.Dispose();
                this.systemChangeSubscription.Dispose();

                foreach (var r in this.roomCache.Values)
                {
                    r.Dispose();
                }
            }
        }
        #endregion
    }
}
