/*
 * Keeps the Redux store's radio preset state in step with the current room reported by the room
 * cache. Each room change disposes the previous room's watchers, cancels its token and dispatches
 * WaitingForRoom. For an added room it then chains watchers: a true Active value starts a watcher
 * on Enabled, and a true Enabled value starts watchers on the source name, preset snapshot and
 * provider name, each forwarding values as store actions. Subscribe must run before room changes
 * arrive, because Dispatch uses the store it sets, and disposal stops all further dispatches.
 */
using System;
using System.Reactive.Disposables;
using System.Threading;
using bravarex.Core.Browse.RadioPresets.Store;
using bravarex.Core.Common;
using meldaTo;
using CyreTro.Os.App;
using Redux;

namespace bravarex.Core.Browse.RadioPresets
{
    internal class RadioPresetsManager : IDisposable
    {
        private readonly ILog log;
        private readonly IWatchableThread thread;
        private readonly DisposeHandler disposeHandler;
        /// <summary>
        /// Holds the name, snapshot and provider-name watchers created while radio is enabled;
        /// Clear disposes and removes them on each room change or when radio becomes disabled.
        /// </summary>
        private readonly CompositeDisposable radioWatchers;
        private readonly IStandardRoomCache standardRoomCache;
        /// <summary>
        /// Parent of each per-room token source, which is linked to it.
        /// </summary>
        private readonly CancellationTokenSource managerTokenSource;
        /// <summary>
        /// Replaced on each room change; callbacks capture its token, so callbacks from an earlier
        /// room see cancellation and do nothing.
        /// </summary>
        private CancellationTokenSource roomTokenSource;

        /// <summary>
        /// Set first in Dispose, so callbacks and Dispatch calls that arrive during or after
        /// teardown return early.
        /// </summary>
        private bool disposed;

        private IStore<AppState> store;

        private IDisposable radioActiveWatcher;
        private IDisposable radioEnabledWatcher;
        private IDisposable roomCacheSubscription;

        private StandardRoomWatcherRadio stdRoomWatcherRadio;

        public RadioPresetsManager(ILog log,
            IWatchableThread thread,
            IStandardRoomCache standardRoomCache = null)
        {
            this.log = log;
            this.thread = thread;
            disposeHandler = new DisposeHandler();
            radioWatchers = new CompositeDisposable(2);
            managerTokenSource = new CancellationTokenSource();
            // Falls back to the MvvmCross IoC container when no cache is passed in; Subscribe
            // resolves the store the same way.
            this.standardRoomCache =
                standardRoomCache ?? MvvmCross.Mvx.IoCProvider.Resolve<IStandardRoomCache>();
        }

        public void Subscribe(IStore<AppState> constructedStore = null)
        {
            // The store is assigned before subscribing, so a change delivered during Subscribe can
            // already dispatch.
            store = constructedStore ?? MvvmCross.Mvx.IoCProvider.Resolve<IStore<AppState>>();

            roomCacheSubscription = standardRoomCache.WhenCurrentRoomChangeOccurs.Subscribe(
                WhenCurrentRoomChangeOccurs);
        }

        private void WhenCurrentRoomChangeOccurs(RoomChange change)
        {
            try
            {
                // Other change types are ignored; a Remove resets state to WaitingForRoom without
                // building new watchers.
                switch (change.ChangeType)
                {
                    case ERoomChangeType.Add:
                        CreatePresetWatcherForRoom(change.Room);
                        break;
                    case ERoomChangeType.Remove:
                        CreatePresetWatcherForRoom(null);
                        break;
                }
            }
            catch (Exception e)
            {
                // Exceptions from setting up watchers are logged here rather than passed back to
                // the room cache observable.
                log.With(nameof(RadioPresetsManager), nameof(WhenCurrentRoomChangeOccurs)).Write(
                    "Failed to process change in current room.", e);
            }
        }

        private void CreatePresetWatcherForRoom(IStandardRoom incomingRoom)
        {
            thread.Assert();

            // The old room's watchers are disposed before any new ones are created.
            radioWatchers.Clear();
            radioEnabledWatcher?.Dispose();
            radioEnabledWatcher = null; // Can't hurt to be explicit.
            radioActiveWatcher?.Dispose();
            radioActiveWatcher = null;
            stdRoomWatcherRadio?.Dispose();
            stdRoomWatcherRadio = null; // Can't hurt to be explicit.

            // Cancelling the old token stops callbacks and preset reads of the previous room; the
            // new source is linked to the manager token, so cancelling that one also cancels this
            // one.
            roomTokenSource?.Cancel();
            roomTokenSource?.Dispose();
            roomTokenSource = CancellationTokenSource.CreateLinkedTokenSource(managerTokenSource.Token);
            var token = roomTokenSource.Token;
            // Status stays WaitingForRoom, even for an Add, until a preset list or Unavailable is
            // dispatched.
            Dispatch(new RadioPresetsOnRoomStateChanged(ERadioPresetStatus.WaitingForRoom));

            // Skipped once disposed, so no room watcher is created after Dispose.
            disposeHandler.WhenNotDisposed(() =>
            {
                if (incomingRoom != null)
                {
                    var localisedTextProvider = MvvmCross.Mvx.IoCProvider.Resolve
                        <ILocalisedTextProvider>();

                    stdRoomWatcherRadio =
                        new StandardRoomWatcherRadio(incomingRoom, log, localisedTextProvider);

                    radioActiveWatcher = stdRoomWatcherRadio.Active.ToObservable(
                        nameof(CreatePresetWatcherForRoom)).Subscribe(isActive =>
                    {
                        // The token captured here belongs to this room, so values reported after a
                        // later room change are ignored.
                        OnRadioActiveChanged(isActive, token);
                    });
                }
            });
        }

        private void OnRadioActiveChanged(bool isActive, CancellationToken cancellationToken)
        {
            if (disposed || cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // Only a true value acts, by starting a watcher on Enabled; false leaves the current
            // state as it is.
            if (isActive)
            {
                radioEnabledWatcher = stdRoomWatcherRadio.Enabled.ToObservable(
                    nameof(OnRadioActiveChanged)).Subscribe(isEnabled =>
                {
                    OnRadioEnabledChanged(isEnabled, cancellationToken);
                });
            }
        }

        private void OnRadioEnabledChanged(bool isEnabled, CancellationToken cancellationToken)
        {
            if (disposed || cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // When enabled, three watchers feed the store; when disabled, they are disposed and
            // status becomes Unavailable.
            if (isEnabled)
            {
                radioWatchers.Add(stdRoomWatcherRadio.Name.CreateWatcher(name =>
                {
                    Dispatch(new RadioPresetsSetConfiguredSourceName(name));
                }, nameof(OnRadioEnabledChanged)));

                radioWatchers.Add(stdRoomWatcherRadio.Snapshot.CreateWatcher(presets =>
                {
                    OnPresetListChanged(presets, cancellationToken);
                }, nameof(OnRadioEnabledChanged)));

                radioWatchers.Add(stdRoomWatcherRadio.ProviderName.CreateWatcher(name =>
                {
                    Dispatch(new RadioPresetsSetProviderName(name));
                }, nameof(OnRadioEnabledChanged)));

                // Returns so the disabled-path teardown below does not run.
                return;
            }

            radioWatchers.Clear();
            Dispatch(new RadioPresetsOnRoomStateChanged(ERadioPresetStatus.Unavailable));
        }

        private void OnPresetListChanged(IWatchableSnapshot<IMediaPreset> newPresets,
            CancellationToken cancellationToken)
        {
            if (disposed || cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // Reads the whole snapshot from index 0 up to Total, e.g. Total 6 reads items 0 to 5,
            // and publishes it as an Available preset list.
            newPresets.Read(0, newPresets.Total, cancellationToken, radios =>
            {
                // Checked again in case disposal or a room change happened before the callback
                // runs.
                if (disposed || cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                Dispatch(new RadioPresetsSetPresetList(
                    ERadioPresetStatus.Available, radios.Data));
            });
        }

        private void Dispatch(IAction action)
        {
            // Actions after disposal are dropped instead of reaching the store.
            if (disposed)
            {
                return;
            }

            store.Dispatch(action);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                disposed = true;
                disposeHandler.Dispose();
                // The room subscription is disposed early so no new room change starts watchers
                // during the rest of teardown.
                roomCacheSubscription?.Dispose();
                roomTokenSource?.Dispose();
                managerTokenSource.Dispose();
                radioWatchers.Dispose();
                radioEnabledWatcher?.Dispose();
                radioActiveWatcher?.Dispose();
                stdRoomWatcherRadio?.Dispose();
            }
        }
    } // RadioPresetsManager
} // bravarex.Core.Browse.RadioPresets
