/*
 * Follows the room's pins source and exposes its pin data. Each time the source list opens or
 * changes, it picks the pins source whose Name sorts first and asynchronously creates an
 * IProxyPins on that source's device. The creation callback publishes the device Udn, wraps both
 * proxy snapshots, builds throttled status observables, and then marks the watcher enabled and
 * active. DeleteProxy runs on update, on going inactive and on dispose: it cancels any pending
 * creation and disposes the wrappers and the proxy. The public members read the proxy or these
 * fields under iDisposeHandler.Lock(), and those reading through iProxy or the wrappers need a
 * proxy to have been created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

using meldaTo;

namespace CyreTro.Os.App
{
    /// <summary>
    /// This class watches everything in the Room that's related to Pins.
    /// </summary>
    public class StandardRoomWatcherPins : StandardRoomWatcher, IDisposableStandardRoomWatcherPins
    {
        public StandardRoomWatcherPins(IStandardRoom aRoom, ILog aLog)
            : base(aRoom, aLog)
        {
            // Starts empty, holds the Udn of the device whose pins proxy was created, and is set
            // back to empty when an evaluation finds no pins source.
            iWatchableSubscribedUdn = new Watchable<string>(aRoom.Network, "subscribedUdn", string.Empty);

            // Registration comes after the watchable is built, so the field exists before any
            // source evaluation uses it.
            iSources.AddWatcher(this);
        }

        public override void Dispose(bool aDisposing)
        {
            base.Dispose(aDisposing);

            if (aDisposing)
            {
                // DeleteProxy runs before iDisposed is set, so a pending Create is cancelled while
                // the flag is still false.
                DeleteProxy();

                // The only reader is the assertion in the proxy-creation callback, which trips if
                // a callback still arrives after disposal.
                iDisposed = true;

                iWatchableSubscribedUdn?.Dispose();
                iWatchableSubscribedUdn = null;
            }
        }

        // IStandardRoomWatcherPins

        public IReadOnlyCollection<string> SupportedModes
        {
            get
            {
                using (iDisposeHandler.Lock())
                {
                    return iProxy.SupportedModes;
                }
            }
        }

        public IWatchable<string> SubscribedUdn
        {
            get
            {
                using (iDisposeHandler.Lock())
                {
                    return iWatchableSubscribedUdn;
                }
            }
        }

        /// <summary>
        /// Null until a proxy callback has run CreateObservables, and set back to null by an
        /// evaluation that finds no pins source; DeleteProxy alone leaves the last observable in
        /// place.
        /// </summary>
        public IObservable<PinStatus> PinStatus
        {
            get
            {
                using (iDisposeHandler.Lock())
                {
                    return iObservablePinStatus;
                }
            }
        }

        public IObservable<AccountPinStatus> AccountPinsStatus
        {
            get
            {
                using (iDisposeHandler.Lock())
                {
                    return iObservableAccountPinStatus;
                }
            }
        }

        /// <summary>
        /// Delete, Swap and Set return the proxy's task without awaiting it, so the dispose lock
        /// only covers starting the call, not its completion.
        /// </summary>
        public Task Delete(uint aId)
        {
            using (iDisposeHandler.Lock())
            {
                return iProxy.Delete(aId);
            }
        }

        public Task Swap(uint aIndex1, uint aId1, uint aIndex2, uint aId2)
        {
            using (iDisposeHandler.Lock())
            {
                return iProxy.Swap(aIndex1, aId1, aIndex2, aId2);
            }
        }

        public Task Set(uint aIndex, string aMode, string aType, string aUri, string aTitle, string aDescription, bool aShuffle, string aArtworkUri)
        {
            using (iDisposeHandler.Lock())
            {
                return iProxy.Set(aIndex, aMode, aType, aUri, aTitle, aDescription, aShuffle, aArtworkUri);
            }
        }

        public uint DeviceMaxCount
        {
            get
            {
                using (iDisposeHandler.Lock())
                {
                    return iProxy.DeviceMaxCount;
                }
            }
        }

        public IWatchable<uint> AccountMaxCount
        {
            get
            {
                using (iDisposeHandler.Lock())
                {
                    return iProxy.AccountMaxCount;
                }
            }
        }

        public IWatchable<uint> DevicePinCountSparse
        {
            get
            {
                using (iDisposeHandler.Lock())
                {
                    return iProxy.DevicePinCountSparse;
                }
            }
        }

        public IWatchable<uint> AccountPinCountSparse
        {
            get
            {
                using (iDisposeHandler.Lock())
                {
                    return iProxy.AccountPinCountSparse;
                }
            }
        }

        public IWatchable<bool> AccountPinsEnabled
        {
            get
            {
                using (iDisposeHandler.Lock())
                {
                    return iProxy.AccountPinsEnabled;
                }
            }
        }

        public IWatchable<bool> CloudConnected
        {
            get
            {
                using (iDisposeHandler.Lock())
                {
                    return iProxy.CloudConnected;
                }
            }
        }

        /// <summary>
        /// Returns the wrapper built in the creation callback around iProxy.Snapshot, not the
        /// proxy's own snapshot.
        /// </summary>
        public IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot
        {
            get
            {
                using (iDisposeHandler.Lock())
                {
                    return iWatchableSnapshot.Snapshot;
                }
            }
        }

        public IWatchable<IWatchableSnapshot<IMediaPreset>> SnapshotSparse

        {
            get
            {
                using (iDisposeHandler.Lock())
                {
                    return iWatchableSnapshotSparse.Snapshot;
                }
            }
        }

        // StandardRoomWatcher

        protected override void OnSetInactive()
        {
            using (iDisposeHandler.Lock())
            {
                // Going inactive drops the proxy under the dispose lock, so it cannot race with
                // Dispose.
                DeleteProxy();
            }
        }

        protected override void EvaluateEnabledOpen(IEnumerable<ITopologySource> aValue)
        {
            // On open no proxy exists yet, so nothing needs deleting before evaluating.
            SetEnabled(false);
            EvaluateEnabled(aValue);
        }

        protected override void EvaluateEnabledUpdate(IEnumerable<ITopologySource> aValue, IEnumerable<ITopologySource> aPrevious)
        {
            SetEnabled(false);
            // Deleting first clears iProxy and the token source, which the assertions in
            // EvaluateEnabled require before a new Create.
            DeleteProxy();
            EvaluateEnabled(aValue);
        }

        private void EvaluateEnabled(IEnumerable<ITopologySource> aValue)
        {
            var pins = new List<ITopologySource>();

            foreach (ITopologySource source in aValue)
            {
                if (source.IsPinsSource())
                {
                    pins.Add(source);
                }
            }

            // Visibility is not checked here. With sources named "Pins B" and "Pins A", "Pins A"
            // is chosen; with none, pin is null.
            ITopologySource pin = pins.OrderBy(s => s.Name).FirstOrDefault();

            if (pin != null)
            {
                Do.Assert(iProxy == null);
                Do.Assert(iCancellationTokenSource == null);
                // A fresh token for each creation; DeleteProxy cancels it so the callback of a
                // superseded Create is abandoned.
                iCancellationTokenSource = new CancellationTokenSource();

                // Asynchronous Create() call to ensure network thread not blocked on proxy
                // creation during SSDP responses.
                pin.Device.Create<IProxyPins>((proxy) =>
                {
                    Do.Assert(!iDisposed, "disposed in callback");
                    Do.Assert(iProxy == null, "this.pins != null in callback");
                    iProxy = proxy;

                    // The Udn, the wrappers and the observables are all set before
                    // SetEnabled(true), so consumers find complete state once the watcher is
                    // enabled.
                    iWatchableSubscribedUdn.Update(iProxy.Device.Udn);
                    iWatchableSnapshot = new WatchableSourceSelectorWatchableSnapshot(iNetwork, pin, iProxy.Snapshot);
                    iWatchableSnapshotSparse = new WatchableSourceSelectorWatchableSnapshot(iNetwork, pin,
                                                                                            iProxy.SnapshotSparse);
                    CreateObservables();
                    SetEnabled(true);
                    SetActive();
                }, iCancellationTokenSource.Token);
            }
            else
            {
                // With no pins source, the Udn and both observables are cleared only if the
                // watcher is not disposed, and SetActive is called at once instead of waiting for
                // a callback.
                iDisposeHandler.WhenNotDisposed(() =>
                {
                    iWatchableSubscribedUdn.Update(string.Empty);
                    iObservablePinStatus = null;
                    iObservableAccountPinStatus = null;
                });
                SetActive();
            }
        }

        private void CreateObservables()
        {
            Do.Assert(iProxy != null, "Attempting to create observables from a null pins proxy.");

            // Read once: later changes to the device maximum are not reflected in the PinStatus
            // values emitted.
            uint deviceMax = iProxy.DeviceMaxCount;

            var pinSnapshotObservable = iProxy.Snapshot.ToObservable();
            var pinObservable = iProxy.AccountMaxCount.ToObservable();
            // CombineLatest first emits once both streams have produced a value, then again on
            // every change to either. Throttle passes a value only after 100 ms with no newer one,
            // so a burst of snapshot updates yields just the last PinStatus.
            iObservablePinStatus = pinSnapshotObservable.CombineLatest(
                    pinObservable, (snapshot, accountMax) => new PinStatus(Room.Id, snapshot, deviceMax, accountMax))
                .Throttle(kDefaultObservableThrottle);

            var pinAccountEnabledObservable = iProxy.AccountPinsEnabled.ToObservable();
            var pinCloudConnectedObservable = iProxy.CloudConnected.ToObservable();
            // Same pattern for the account flags: one AccountPinStatus per quiet period after
            // either flag changes.
            iObservableAccountPinStatus = pinAccountEnabledObservable.CombineLatest(
                    pinCloudConnectedObservable, (accountEnabled, cloudConnected) => new AccountPinStatus(accountEnabled, cloudConnected))
                .Throttle(kDefaultObservableThrottle);
        }

        private void DeleteProxy()
        {
            // Cancelling before disposing stops a pending Create from delivering a proxy. The
            // wrappers are disposed before the proxy whose snapshots they wrap.
            iCancellationTokenSource?.Cancel();
            iCancellationTokenSource?.Dispose();
            iCancellationTokenSource = null;

            iWatchableSnapshot?.Dispose();
            iWatchableSnapshot = null;

            iWatchableSnapshotSparse?.Dispose();
            iWatchableSnapshotSparse = null;

            iProxy?.Dispose();
            iProxy = null;
        }

        private bool iDisposed;

        private WatchableSourceSelectorWatchableSnapshot iWatchableSnapshot;
        private WatchableSourceSelectorWatchableSnapshot iWatchableSnapshotSparse;

        private IProxyPins iProxy;
        private CancellationTokenSource iCancellationTokenSource;

        private Watchable<string> iWatchableSubscribedUdn;

        private IObservable<PinStatus> iObservablePinStatus;
        private IObservable<AccountPinStatus> iObservableAccountPinStatus;
        /// <summary>
        /// Quiet period used by both throttled observables.
        /// </summary>
        private static readonly TimeSpan kDefaultObservableThrottle = TimeSpan.FromMilliseconds(100);

    }
}
