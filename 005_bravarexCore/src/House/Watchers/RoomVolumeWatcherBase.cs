/*
 * Shared base for the volume watchers. It watches a controller's HasVolume and, on each value,
 * tears down and rebuilds the watchers for mute, volume, limit, zone receiver and standby, calling
 * abstract hooks that subclasses turn into store actions. Detail watchers exist only while
 * HasVolume is true, and the zone receiver and standby ones only when the controller has a room.
 * Dispatch is either queued through the base class or sent straight to the store.
 */
using CyreTro.Os.App;
using Redux;
using System;
using System.Threading.Tasks;

namespace bravarex.Core.House.Watchers
{
    internal abstract class RoomVolumeWatcherBase : global::Core.Common.Support.Store.AsyncDispatchWatcher
    {
        private readonly bool asyncDispatch;
        private readonly IDisposable hasVolumeWatcher;

        /// <summary>
        /// Not readonly because a fresh set replaces it on every HasVolume change; a disposed
        /// CompositeDisposable cannot take new items.
        /// </summary>
        private System.Reactive.Disposables.CompositeDisposable subscriptions;

        public RoomVolumeWatcherBase(
            IVolumeController volumeController,
            IStore<AppState> store,
            bool asyncDispatch) : base(store)
        {
            this.RoomId = volumeController.Id;
            this.Controller = volumeController;
            this.asyncDispatch = asyncDispatch;

            this.subscriptions = new System.Reactive.Disposables.CompositeDisposable();

            this.hasVolumeWatcher = volumeController.HasVolume.CreateWatcher(hasVolume =>
            {
                // Disposing the old set before the hook runs stops detail callbacks from the
                // earlier state arriving after the new has-volume value is reported.
                this.subscriptions.Dispose();
                this.subscriptions = new System.Reactive.Disposables.CompositeDisposable();

                this.OnHasVolumeUpdated(hasVolume);

                if (hasVolume)
                {
                    this.subscriptions.Add(volumeController.Mute.CreateWatcher(this.OnMuteUpdated));
                    this.subscriptions.Add(volumeController.Volume.CreateWatcher(this.OnVolumeUpdated));
                    this.subscriptions.Add(volumeController.VolumeLimit.CreateWatcher(this.OnVolumeLimitUpdated));

                    if (volumeController.Room != null)
                    {
                        this.subscriptions.Add(volumeController.Room.ZoneReceiver.ToObservable().Subscribe(
                           zr => this.OnZoneReceiverUpdated(volumeController.Room)));
                        this.subscriptions.Add(volumeController.Room.Standby.ToObservable().Subscribe(
                            standby => this.OnStandbyUpdated(standby)));
                    }
                }
            });
        }

        public string RoomId { get; private set; }

        public IVolumeController Controller { get; private set; }
        public abstract void OnHasVolumeUpdated(bool hasVolume);

        public abstract void OnMuteUpdated(bool mute);

        public abstract void OnVolumeUpdated(uint volume);

        public abstract void OnVolumeLimitUpdated(uint volumeLimit);

        public abstract void OnZoneReceiverUpdated(IStandardRoom room);

        public abstract void OnStandbyUpdated(EStandby standby);

        protected override Task Dispatch(IAction action)
        {
            if (this.asyncDispatch)
            {
                return base.Dispatch(action);
            }
            else
            {
                // Synchronous path: the store has the action before this returns, and the
                // completed task's value carries no meaning.
                this.store.Dispatch(action);
                return Task.FromResult(false);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The current detail set is disposed first, then the HasVolume watcher that would
                // otherwise recreate it.
                this.subscriptions.Dispose();
                this.hasVolumeWatcher.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
