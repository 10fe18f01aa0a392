/*
 * Keeps one volume watcher per zone volume controller for a room, rebuilding the whole set
 * whenever the provider's controller sequence changes. The callback registered in the constructor
 * disposes the previous watchers, dispatches the listener room ids to the store, then assigns
 * roles by position: first controller as master, second as current room, the rest as listeners. A
 * lone controller becomes only the current room. Dispose tears down the watchers and then the
 * controller subscription.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using CyreTro.Os.App;
using bravarex.Core.SelectedRoom.Store;

namespace bravarex.Core.House.Watchers
{
    class ZoneVolumeWatcher : IDisposable
    {
        private readonly Redux.IStore<AppState> store;
        private readonly IDisposable controllerWatcher;
        private readonly List<RoomVolumeWatcherBase> volumeWatchers;

        public ZoneVolumeWatcher(
            string roomId,
            IZoneVolumeControllerProvider zoneVolumeControllerProvider,
            Redux.IStore<AppState> store
        )
        {
            this.store = store;
            this.volumeWatchers = new List<RoomVolumeWatcherBase>();
            this.controllerWatcher =
                zoneVolumeControllerProvider.VolumeControllers.CreateWatcher((volumeControllers) =>
                {
                    // Old watchers are disposed before new ones are added, so the list only holds
                    // watchers for the latest controller sequence.
                    DisposeExistingWatchers();

                    // Listener ids are the controllers past index 1: with controllers A, B and C
                    // this gives only C's id, and with one or two controllers it is empty.
                    var listenerIds =
                        volumeControllers.Count() <= 1
                            ? Enumerable.Empty<string>()
                            : volumeControllers.Skip(2).Select(c => c.Id).ToArray();

                    // Dispatched on every change, so an empty id list is sent when no controllers
                    // remain.
                    this.store.Dispatch(new SelectedRoomListeners(roomId, listenerIds));

                    if (volumeControllers.Any())
                    {
                        if(volumeControllers.Count() == 1)
                        {
                            this.volumeWatchers.Add(new CurrentRoomVolumeWatcher(volumeControllers.Single(), this.store));
                        }
                        else
                        {
                            // Master and listener watchers are created with asyncDispatch set; the
                            // current room watcher gets no such argument.
                            this.volumeWatchers.Add(
                                new MasterRoomVolumeWatcher(
                                    volumeControllers.ElementAt(0),
                                    this.store,
                                    asyncDispatch: true
                                )
                            );

                            this.volumeWatchers.Add(
                                new CurrentRoomVolumeWatcher(volumeControllers.ElementAt(1), this.store)
                            );

                            foreach (var volumeController in volumeControllers.Skip(2))
                            {
                                this.volumeWatchers.Add(new ListenerRoomVolumeWatcher(
                                    volumeController, 
                                    this.store, 
                                    asyncDispatch: true
                                ));
                            }
                        }
                    }
                });
        }

        public int Count => volumeWatchers.Count;

        public IEnumerable<RoomVolumeWatcherBase> VolumeWatchers => volumeWatchers;

        private void DisposeExistingWatchers()
        {
            foreach (var watcher in this.volumeWatchers)
            {
                watcher.Dispose();
            }
            // Clearing after disposing keeps a later rebuild or Dispose from disposing the same
            // watchers twice.
            this.volumeWatchers.Clear();
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeExistingWatchers();

                // Disposed after the watchers it created.
                this.controllerWatcher.Dispose();
            }
        }
    }
}
