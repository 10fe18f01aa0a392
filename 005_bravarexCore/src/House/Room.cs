/*
 * Keeps one room's state in the Redux store and sends commands from the user interface to the
 * room's devices. Watchers created in the constructor run for the whole lifetime of the object. A
 * second set, built in SubscribeFull and torn down in UnsubscribeFull, exists only while the room
 * is selected. Commands that go through those fields do nothing when the room is not selected. The
 * class also watches the room's topology groups and records a discovery state for each device in
 * Udn, dispatching every change to the store.
 */
using Linn.Ticketing.Interfaces;
using Newtonsoft.Json.Linq;
using meldaTo;
using CyreTro.Os.App;
using bravarex.Core.Common;
using bravarex.Core.Common.Snapshots;
using bravarex.Core.House.Store;
using bravarex.Core.House.Watchers;
using bravarex.Core.Settings.TorneLio.Store;
using bravarex.Core.SelectedRoom.Store;
using Redux;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace bravarex.Core.House
{
    internal class Room : IRoom, IDisposable, IWatcher<IEnumerable<ITopologyGroup>>
    {
        /// <summary>
        /// Set once Dispose runs. After that, SubscribeFull no longer builds watchers.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Tracks whether this object is registered on room.Groups, so Init never adds it twice.
        /// </summary>
        private bool isWatchingGroups;
        private readonly ILog log;
        private readonly IStandardRoom room;
        private readonly IStore<AppState> store;
        private readonly IWatchableThread thread;
        /// <summary>
        /// Cancelled on dispose so that proxy creations started by AttachDsLog are abandoned.
        /// </summary>
        private readonly CancellationTokenSource tokenSource;
        private readonly RoomListenersWatcher listenersWatcher;
        private readonly RoomSenderWatcher senderWatcher;
        private readonly IDisposable basicRoomInfoWatcher;
        private readonly IStandardRoomInfo infoController;
        private readonly IStandardRoomController roomController;
        /// <summary>
        /// The fields from here down, apart from tagManager, belong to the full subscription. They
        /// stay null unless SubscribeFull has run without a later UnsubscribeFull.
        /// </summary>
        private StandardRoomWatcherExternal stdRoomWatcherExternal;
        private RoomExternalSourceWatcher roomExternalSourceWatcher;
        private RoomWatcher roomWatcher;
        private IStandardRoomTime timeController;
        private RoomInfoWatcher roomInfoWatcher;
        private RoomTimeWatcher roomTimeWatcher;
        private IZoneVolumeControllerProvider zoneVolumeProvider;
        private ZoneVolumeWatcher zoneVolumeWatcher;
        private IDisposableStandardRoomWatcherMusic musicWatcher;
        private IDisposable sourceWatcher;
        private IDisposable roomInfoNextWatcher;
        private IDisposable groupingInfoWatcher;
        private readonly ITagManager tagManager = new TagManager();

        public Room(IStandardRoom room, ILog log, IWatchableThread thread, IStore<AppState> store)
        {
            this.room = room;
            this.thread = thread;
            this.log = log;
            this.store = store;
            isWatchingGroups = false;

            // Maps each device Udn seen in the room's groups to its last dispatched discovery
            // state.
            Udn = new Dictionary<string, ERoomDiscoveryState>();
            tokenSource = new CancellationTokenSource();

            Id = room.Id;
            Name = room.Name;
            ModelName = room.ModelName;
            Location = room.Location;
            ProductImage = room.ProductImageUri;
            ProductHiresImage = room.ProductHiresImageUri;

            // These watchers and controllers live as long as the Room. The per-selection watchers
            // are created later, in SubscribeFull.
            listenersWatcher = new RoomListenersWatcher(Id, this.room, store);
            senderWatcher = new RoomSenderWatcher(Id, this.room, store);

            roomController = room.CreateController();
            infoController = room.CreateInfoController();

            basicRoomInfoWatcher = new BasicRoomInfoWatcher(Id, room, infoController, roomController, store);
        }

        public void Init()
        {
            if (!isWatchingGroups)
            {
                // The flag is set before AddWatcher is called, so a callback that arrives during
                // registration still sees the object as registered.
                isWatchingGroups = true;
                room.Groups.AddWatcher(this);
            }
        }

        public void RefreshAvailability()
        {
            // The watcher is removed and the flag cleared so that Init passes its guard and
            // registers again.
            if (isWatchingGroups)
            {
                room.Groups.RemoveWatcher(this);
                isWatchingGroups = false;
            }

            Init();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path does any work, so a finalizer call with false releases nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                disposed = true;
                // Cancelling comes first so that pending AttachDsLog device work stops before the
                // room is released.
                tokenSource.Cancel();
                tokenSource.Dispose();
                // The full subscription is torn down before infoController and roomController are
                // disposed, because RoomWatcher and RoomInfoWatcher were built over them. This
                // also dispatches RoomClearIfSelected.
                UnsubscribeFull();
                basicRoomInfoWatcher.Dispose();
                infoController.Dispose();
                roomController.Dispose();
                room.Groups.RemoveWatcher(this);
                listenersWatcher.Dispose();
                senderWatcher.Dispose();
            }
        }

        /// <summary>
        /// Builds the source key sent with SourceSelected. For example, a device Udn "x", index 3,
        /// name "N" and type "T" give "x/3/N/T".
        /// </summary>
        private static string CreateId(ITopologySource source)
        {
            return $"{source.Device.Udn}/{source.Index}/{source.Name}/{source.Type}";
        }

        private void Dispatch(IAction action)
        {
            store.Dispatch(action);
        }

        public string Id { get; }
        public string Name { get; }
        public string ModelName { get; }
        public string Location { get; }
        public string ProductImage { get; }
        public string ProductHiresImage { get; }
        public Dictionary<string, ERoomDiscoveryState> Udn { get; }

        #region FullSubscription

        public void OnRoomSelected()
        {
            SubscribeFull();
        }

        /// <summary>
        /// Must run on the thread that thread.Assert checks. Even when the room is already
        /// disposed, the selected id and name are still dispatched.
        /// </summary>
        public void SubscribeFull()
        {
            thread.Assert();

            if (!disposed)
            {
                roomWatcher = new RoomWatcher(Id, roomController, store);
                stdRoomWatcherExternal = new StandardRoomWatcherExternal(room, log);
                roomExternalSourceWatcher = new RoomExternalSourceWatcher(Id, stdRoomWatcherExternal, store);
                timeController = room.CreateTimeController();
                roomTimeWatcher = new RoomTimeWatcher(Id, timeController, store);
                roomInfoWatcher = new RoomInfoWatcher(Id, infoController, store);
                roomInfoNextWatcher = new RoomInfoNextWatcher(roomController, store);
                zoneVolumeProvider = room.CreateZoneVolumeControllerProvider();
                zoneVolumeWatcher = new ZoneVolumeWatcher(room.Id, zoneVolumeProvider, store);
                groupingInfoWatcher = new GroupingInfoWatcher(room, store);
                musicWatcher = new StandardRoomWatcherMusic(room, log);

                // Every time the room's source changes, the store gets SourceSelected with the key
                // that CreateId builds.
                sourceWatcher = room.Source.CreateWatcher(source => Dispatch(new SourceSelected(room.Id, CreateId(source))));
            }

            Dispatch(new SelectedRoomId(Id));
            Dispatch(new SelectedRoomName(Name));
        }

        public void OnRoomDeselected()
        {
            UnsubscribeFull();
        }

        /// <summary>
        /// Each field is disposed and then nulled, so the ?. checks in the command methods turn
        /// into no-ops once the room is deselected.
        /// </summary>
        private void UnsubscribeFull()
        {
            thread.Assert();

            sourceWatcher?.Dispose();
            sourceWatcher = null;

            musicWatcher?.Dispose();
            musicWatcher = null;

            roomInfoNextWatcher?.Dispose();
            roomInfoNextWatcher = null;

            groupingInfoWatcher?.Dispose();
            groupingInfoWatcher = null;

            zoneVolumeWatcher?.Dispose();
            zoneVolumeWatcher = null;

            zoneVolumeProvider?.Dispose();
            zoneVolumeProvider = null;

            roomInfoWatcher?.Dispose();
            roomInfoWatcher = null;

            roomTimeWatcher?.Dispose();
            roomTimeWatcher = null;

            timeController?.Dispose();
            timeController = null;

            roomExternalSourceWatcher?.Dispose();
            roomExternalSourceWatcher = null;

            stdRoomWatcherExternal?.Dispose();
            stdRoomWatcherExternal = null;

            roomWatcher?.Dispose();
            roomWatcher = null;

            groupingInfoWatcher?.Dispose();
            groupingInfoWatcher = null;

            // Lets the store clear the selection if this room is still the selected one.
            Dispatch(new RoomClearIfSelected(Id));
        }

        #endregion FullSubscription

        #region IRoomCommand

        public void SetStandby(bool standby)
        {
            room.SetStandby(standby);
        }

        /// <summary>
        /// The master volume commands are queued on thread rather than run inline.
        /// zoneVolumeProvider is read only when the action runs, and if the room was deselected by
        /// then the action does nothing.
        /// </summary>
        public void SetMasterMute(bool mute)
        {
            thread.Schedule(() => zoneVolumeProvider?.MasterVolumeController.Value.SetMute(mute));
        }

        public void SetMasterVolume(uint volume)
        {
            thread.Schedule(() => zoneVolumeProvider?.MasterVolumeController.Value.SetVolume(volume));
        }

        public void MasterVolumeInc()
        {
            thread.Schedule(() => zoneVolumeProvider?.MasterVolumeController.Value.VolumeInc());
        }

        public void MasterVolumeDec()
        {
            thread.Schedule(() => zoneVolumeProvider?.MasterVolumeController.Value.VolumeDec());
        }

        /// <summary>
        /// The per-room volume commands run at once on the caller's thread. They do nothing when
        /// there is no provider or when roomId has no controller.
        /// </summary>
        public void SetMute(string roomId, bool mute)
        {
            zoneVolumeProvider?.VolumeControllerForRoom(roomId)?.SetMute(mute);
        }

        public void SetVolume(string roomId, uint volume)
        {
            zoneVolumeProvider?.VolumeControllerForRoom(roomId)?.SetVolume(volume);
        }

        public void Seek(uint seconds)
        {
            roomController.Seek(seconds);
        }

        public void VolumeInc(string roomId)
        {
            zoneVolumeProvider?.VolumeControllerForRoom(roomId)?.VolumeInc();
        }

        public void VolumeDec(string roomId)
        {
            zoneVolumeProvider?.VolumeControllerForRoom(roomId)?.VolumeDec();
        }

        public void Play()
        {
            roomController.Play();
        }

        public void Stop()
        {
            roomController.Stop();
        }

        public void Pause()
        {
            roomController.Pause();
        }

        public void Previous()
        {
            roomController.Previous();
        }

        public void Next()
        {
            roomController.Next();
        }

        /// <summary>
        /// This depends on SubscribeFull having created roomExternalSourceWatcher.
        /// </summary>
        public void Play(string sourceId)
        {
            roomExternalSourceWatcher.Play(sourceId);
        }

        /// <summary>
        /// Radio and Mix play the Audio.Uri tag of the first datum, so an empty sequence makes
        /// First throw. Playlist and Podcast go through the music watcher's playlist writer, and
        /// any other source value is ignored.
        /// </summary>
        public void PlayNow(ETargetSource source, IEnumerable<IMediaDatum> datums)
        {
            switch (source)
            {
                case ETargetSource.Radio:
                    var datum = datums.First();
                    room.Play(datum[tagManager.Audio.Uri].Value, datum);
                    break;
                case ETargetSource.Mix:
                    var mixDatum = datums.First();
                    room.PlayMix(mixDatum[tagManager.Audio.Uri].Value);
                    break;
                case ETargetSource.Playlist:
                case ETargetSource.Podcast:
                    if (musicWatcher?.PlaylistWriter != null)
                    {
                        // The playlist task is not awaited. Its failure is only logged, through a
                        // continuation that runs only on fault.
                        musicWatcher.PlaylistWriter.Play(datums).ContinueWith(
                            t => log.With(nameof(Room), nameof(PlayNow)).Write(
                                "Failed to add tracks to playlist", t.Exception.GetBaseException()),
                            TaskContinuationOptions.OnlyOnFaulted);
                    }

                    break;
            }
        }

        public void PlayNext(ETargetSource source, IEnumerable<IMediaDatum> datums)
        {
            Do.Assert(source != ETargetSource.Radio, "Attempting to PlayNext() on a source that doesn't support it");

            // When the room is not subscribed there is no playlist writer, and the tracks are
            // dropped without any notice.
            if (musicWatcher?.PlaylistWriter != null)
            {
                musicWatcher.PlaylistWriter.PlayNext(datums).ContinueWith(
                    t => log.With(nameof(Room), nameof(PlayNext)).Write("Failed to add tracks to playlist",
                                                                        t.Exception.GetBaseException()),
                    TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        public void PlayLater(ETargetSource source, IEnumerable<IMediaDatum> datums)
        {
            Do.Assert(source != ETargetSource.Radio, "Attempting to PlayLater() on a source that doesn't support it");

            if (musicWatcher?.PlaylistWriter != null)
            {
                musicWatcher.PlaylistWriter.PlayLater(datums).ContinueWith(
                    t => log.With(nameof(Room), nameof(PlayLater)).Write("Failed to add tracks to playlist",
                                                                         t.Exception.GetBaseException()),
                    TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        public void PlayFromHere(ETargetSource source, IEnumerable<IMediaDatum> parentDatums, IMediaDatum datumToPlayFrom)
        {
            Do.Assert(source != ETargetSource.Radio, "Attempting to PlayFromHere() on a source that doesn't support it");

            if (musicWatcher?.PlaylistWriter != null)
            {
                // The datums are copied to a list once, so that the two lazy queries below read
                // the same sequence.
                var datums = parentDatums.ToList();

                // TakeWhile yields the items before the first match. SkipWhile yields the match
                // and everything after it. For [a,b,c,d] with c, the first part is [a,b] and the
                // second is [c,d]. When nothing matches, the first part is the whole list and the
                // second is empty.
                var datumsBeforeIncludingDatumPlayed = datums.TakeWhile(datum => !new MediaDatumComparer().Equals(datum, datumToPlayFrom));
                var datumsAfterIncludingDatumPlayed = datums.SkipWhile(datum => !new MediaDatumComparer().Equals(datum, datumToPlayFrom));

                // The part starting at the chosen track is passed first, and the earlier part
                // second.
                musicWatcher.PlaylistWriter.PlayFromHere(datumsAfterIncludingDatumPlayed, datumsBeforeIncludingDatumPlayed).ContinueWith(
                    t => log.With(nameof(Room), nameof(PlayFromHere)).Write("Failed to add tracks to playlist", t.Exception.GetBaseException()),
                    TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>
        /// Works only for a successful submission. It reads the room's groups once and asks each
        /// group whose attributes contain "Debug" to send its log, tagged with the endpoint and the
        /// ticket id.
        /// </summary>
        public void AttachDsLog(ITicketSubmission result, string endpoint)
        {
            if (result.Succeeded)
            {
                // The variable is declared before it is assigned so the lambda can capture it and
                // dispose the watcher after handling the groups.
                IDisposable watcher = null;
                watcher = room.Groups.CreateWatcher(groups =>
                {
                    var groupsAbleToLog = groups.Where(g => g.Attributes.Contains("Debug"));
                    if (groupsAbleToLog.Any())
                    {
                        var count = 0;
                        foreach (var group in groupsAbleToLog)
                        {
                            // Each proxy is created with the room's cancellation token. Its
                            // SendLog continuation runs whether or not the send succeeded.
                            group.Device.Create<IProxyDebug>(proxy => proxy.SendLog(
                                                        JObject.FromObject(new { LogType = endpoint, LogId = result.TicketId })
                                                                .ToString()).
                                                                    ContinueWith(task => room.Network.Schedule(() =>
                                                                    {
                                                                        // Disposes the proxy and counts one completion. Once
                                                                        // the count equals the number of debug groups, for
                                                                        // example after the third of three, TorneLioResult
                                                                        // is dispatched with that number.
                                                                        proxy.Dispose();
                                                                        if (++count == groupsAbleToLog.Count())
                                                                        {
                                                                            Dispatch(new TorneLioResult(result, (uint)groupsAbleToLog.Count()));
                                                                        }
                                                                    })), tokenSource.Token);
                        }
                    }
                    else
                    {
                        // When no group can log, the result is reported at once with a count of
                        // zero.
                        Dispatch(new TorneLioResult(result, 0));
                    }
                    watcher.Dispose();
                });
            }
        }
        #endregion IRoomCommand

        #region IWatcher<IEnumerable<ITopologyGroup>>

        public void ItemOpen(string id, IEnumerable<ITopologyGroup> value)
        {
            SetAvailable(value);
        }

        /// <summary>
        /// Closing does nothing, so devices keep whatever state they last had in Udn.
        /// </summary>
        public void ItemClose(string id, IEnumerable<ITopologyGroup> value)
        {
        }

        /// <summary>
        /// First marks every current group as Available. Then any device Udn that was in previous
        /// but is missing from value becomes Undiscovered.
        /// </summary>
        public void ItemUpdate(string id, IEnumerable<ITopologyGroup> value, IEnumerable<ITopologyGroup> previous)
        {
            SetAvailable(value);

            IEnumerable<ITopologyGroup> notAvailable = previous.Where(v => !value.Any(x => x.Device.Udn == v.Device.Udn));

            if (notAvailable.Any())
            {
                foreach (var item in notAvailable)
                {
                    var udn = item.Device.Udn;

                    // A dispatch happens only when the state actually changes. With previous {A,B}
                    // and value {A}, B is marked Undiscovered once, and later updates do not
                    // dispatch for it again.
                    if (!Udn.ContainsKey(udn) || (Udn.ContainsKey(udn) && Udn[udn] != ERoomDiscoveryState.Undiscovered))
                    {
                        Udn[udn] = ERoomDiscoveryState.Undiscovered;
                        store.Dispatch(new SetDiscoveryState(Id, udn, ERoomDiscoveryState.Undiscovered));
                    }
                }
            }
        }

        /// <summary>
        /// Writes and dispatches Available for every group, even for devices that are already
        /// Available.
        /// </summary>
        private void SetAvailable(IEnumerable<ITopologyGroup> value)
        {
            foreach (var item in value)
            {
                var udn = item.Device.Udn;

                Udn[udn] = ERoomDiscoveryState.Available;
                store.Dispatch(new SetDiscoveryState(Id, udn, ERoomDiscoveryState.Available));
            }
        }

        #endregion IWatcher<IEnumerable<ITopologyGroup>>
    }
}
