/*
 * Radio source controller: it obtains a radio proxy from the device, wraps its preset snapshot so
 * each preset's playing state reflects whether the group is on this source, and raises HasSnapshot
 * once ready.
 */
using System;

namespace CyreTro.Os.App
{
    internal class SourceControllerRadio : SourceController
    {
        IProxyRadio iProxyRadio;
        WatchableSourceSelectorWatchableSnapshot iWatchableSnapshot;

        public SourceControllerRadio(IWatchableThread aThread,
                                        ITopologySource aSource, IWatchableSourceState aSourceState, IWatchableTransportState aTransportState,
                                        ITransportController aTransportController, meldaTo.ILog aLog)
            : base(aThread, aSource, aSourceState, aTransportState, aTransportController, aLog)
        {
        }

        protected override void Subscribe()
        {
            base.Subscribe();
            iSource.Device.Create<IProxyRadio>(new Action<IProxyRadio>((radio) => {
                Do.Assert(!iDisposed, "disposed in callback");
                // Asserts one proxy per subscription; a second callback without an Unsubscribe in
                // between would trip it.
                Do.Assert(iProxyRadio == null, "iProxyRadio != null");
                iProxyRadio = radio;
                iWatchableSnapshot = new WatchableSourceSelectorWatchableSnapshot(iThread, iSource, radio.Snapshot);
                iSourceState.HasSnapshot.Update(true);
            }), cancellationTokenSource.Token);
        }

        protected override void Unsubscribe()
        {
            base.Unsubscribe();
            // The proxy stays null until its callback runs, so an Unsubscribe before then skips
            // releasing the wrapper and proxy.
            if (iProxyRadio != null)
            {
                iWatchableSnapshot.Dispose();
                iProxyRadio.Dispose();
                iProxyRadio = null;
            }
        }

        // ISourceController
        public override IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot => iWatchableSnapshot.Snapshot;
    }
}
