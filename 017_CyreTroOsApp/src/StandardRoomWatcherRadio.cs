/*
 * Follows the room's radio source and publishes its presets, display name and preset provider
 * name. On each evaluation it takes the visible radio source whose Name sorts first and publishes
 * that name. It then asynchronously creates an IProxyRadio and, if the source's group lists
 * "ConfigApp", an IProxyConfigApp on the same device, both under one cancellation token. Every
 * snapshot change, and the arrival of the ConfigApp proxy, re-derives the provider name. That name
 * is kDefaultProvider without a ConfigApp proxy, or else the stored "RadioPresetProvider" value,
 * falling back to the default on failure or a missing key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using meldaTo;

namespace CyreTro.Os.App
{
    /// <summary>
    /// This class watches everything in the Room that's related to Radio.
    /// </summary>
    public class StandardRoomWatcherRadio : StandardRoomWatcher, IDisposableStandardRoomWatcherRadio
    {
        private const string kDefaultName = "Radio";

        private const string kProviderConfigurationKey = "RadioPresetProvider";

        internal const string kDefaultProvider = "TuneIn";

        public StandardRoomWatcherRadio(IStandardRoom aRoom, ILog aLog, ILocalisedTextProvider textProvider = null)
            : base(aRoom, aLog)
        {
            // Without a text provider the name is the constant "Radio"; with one, "Radio" is the
            // fallback for the lookup.
            var name = textProvider == null ? kDefaultName : textProvider.Text("RadioPresets.RadioEndpoint.Name", kDefaultName);
            iWatchableName = new Watchable<string>(iNetwork, "Name", name);
            // The provider name shows the default until OnPresetsUpdated resolves a value.
            iWatchableProviderName = new Watchable<string>(iNetwork, "ProviderName", kDefaultProvider);
            // One token source serves the watcher's whole lifetime; Reset is called before each
            // creation and in DeleteProxy instead of allocating new sources.
            iCancellationTokenSource = new ResetableCancellationTokenSource();

            iSources.AddWatcher(this);
        }

        public override void Dispose(bool aDisposing)
        {
            base.Dispose(aDisposing);

            if (aDisposing)
            {
                DeleteProxy();
                // Disposed only after DeleteProxy, which still calls Reset on it.
                iCancellationTokenSource.Dispose();

                iWatchableName.Dispose();
                iWatchableProviderName.Dispose();

                iDisposed = true;
            }
        }

        protected override void OnSetInactive()
        {
            using (iDisposeHandler.Lock())
            {
                DeleteProxy();
            }
        }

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

        public IWatchable<string> Name
        {
            get
            {
                using (iDisposeHandler.Lock())
                {
                    return iWatchableName;
                }
            }
        }

        public IWatchable<string> ProviderName
        {
            get
            {
                using (iDisposeHandler.Lock())
                {
                    return iWatchableProviderName;
                }
            }
        }

        protected override void EvaluateEnabledOpen(IEnumerable<ITopologySource> value)
        {
            SetEnabled(false);
            EvaluateEnabled(value);
        }

        protected override void EvaluateEnabledUpdate(IEnumerable<ITopologySource> value, IEnumerable<ITopologySource> previous)
        {
            SetEnabled(false);
            DeleteProxy();
            EvaluateEnabled(value);
        }

        private void EvaluateEnabled(IEnumerable<ITopologySource> value)
        {
            var radios = new List<ITopologySource>();

            foreach (ITopologySource source in value)
            {
                // Unlike the pins watcher, only visible sources are considered.
                if (source.Visible)
                {
                    if (source.IsRadioSource())
                    {
                        radios.Add(source);
                    }
                }
            }

            ITopologySource radio = radios.OrderBy(s => s.Name).FirstOrDefault();

            if (radio != null)
            {
                // The name is published before any proxy exists, so it updates even if proxy
                // creation is later cancelled.
                iWatchableName.Update(radio.Name);

                Do.Assert(iProxy == null, "Radio proxy already exists.");
                Do.Assert(iConfigAppProxy == null, "ConfigApp proxy already exists.");

                iCancellationTokenSource.Reset();
                // Captured once so both Create calls below share the same token and are cancelled
                // together.
                CancellationToken cancellationToken = iCancellationTokenSource.Token;

                // Asynchronous Create() call to ensure network thread not blocked on proxy
                // creation during SSDP responses.
                radio.Device.Create<IProxyRadio>((proxy) =>
                {
                    Do.Assert(!iDisposed, "disposed in callback");
                    Do.Assert(iProxy == null, "Radio proxy != null in callback");
                    iProxy = proxy;

                    iWatchableSnapshot = new WatchableSourceSelectorWatchableSnapshot(iNetwork, radio, proxy.Snapshot);
                    // The subscription is kept so DeleteProxy can end it; each snapshot value the
                    // wrapper emits refreshes the provider name.
                    iSnapshotChangedWatcher = iWatchableSnapshot.Snapshot.ToObservable()
                        .Subscribe(_ => OnPresetsUpdated());

                    SetEnabled(true);
                    SetActive();
                }, cancellationToken);

                // If the group offers ConfigApp, get provider name from it
                if (radio.Group.Attributes.Contains("ConfigApp"))
                {
                    // This creation is independent of the radio one, so either callback may run
                    // first; OnPresetsUpdated uses the default provider until the ConfigApp proxy
                    // is set.
                    radio.Device.Create<IProxyConfigApp>((proxy) =>
                    {
                        Do.Assert(!iDisposed, "disposed in callback");
                        Do.Assert(iConfigAppProxy == null, "ConfigApp proxy not null in callback");
                        iConfigAppProxy = proxy;

                        OnPresetsUpdated();
                    }, cancellationToken);
                }
            }
            else
            {
                SetActive();
            }
        }

        private void DeleteProxy()
        {
            iCancellationTokenSource.Reset();

            iSnapshotChangedWatcher?.Dispose();
            iSnapshotChangedWatcher = null;

            iWatchableSnapshot?.Dispose();
            iWatchableSnapshot = null;

            iProxy?.Dispose();
            iProxy = null;

            iConfigAppProxy?.Dispose();
            iConfigAppProxy = null;
        }

        private void OnPresetsUpdated()
        {
            // The check reflects the expected network context; the continuation below schedules
            // its update back through iNetwork instead of updating directly.
            iNetwork.Assert();

            // No ConfigApp proxy; fall back to the default provider.
            if (iConfigAppProxy == null)
            {
                iWatchableProviderName.Update(kDefaultProvider);

                return;
            }

            // Else, iConfigAppProxy is present and can be queried
            iConfigAppProxy.TryGetValue(kProviderConfigurationKey)
                .ContinueWith(t =>
                {
                    // The query may finish after disposal or cancellation; its result is then
                    // dropped.
                    if (iDisposed || t.IsCanceled)
                    {
                        return;
                    }

                    if (t.IsFaulted)
                    {
                        iLog.With("StandardRoomWatcherRadio", "OnPresetsUpdated").Write("Failed to query current radio provider. Falling back to default");
                    }

                    // A result of (true, "X") gives "X"; (false, anything) or a faulted task gives
                    // kDefaultProvider. Result is read only when the task did not fault.
                    string newProvider = !t.IsFaulted && t.Result.Item1 ? t.Result.Item2 : kDefaultProvider;

                    // The update is skipped if the watcher has been disposed by the time the
                    // scheduled work runs.
                    iNetwork.ScheduleWhenNotDisposed(
                        iDisposeHandler,
                        () => iWatchableProviderName.Update(newProvider));
                });
        }

        private readonly Watchable<string> iWatchableName;
        private readonly Watchable<string> iWatchableProviderName;
        private readonly ResetableCancellationTokenSource iCancellationTokenSource;

        private bool iDisposed;

        private WatchableSourceSelectorWatchableSnapshot iWatchableSnapshot;
        private IDisposable iSnapshotChangedWatcher;

        private IProxyRadio iProxy;
        private IProxyConfigApp iConfigAppProxy;
    }
}
