/*
 * Disc source controller: on subscribe it asks the source's device for an SDP proxy. Once the
 * proxy arrives, it wraps the proxy's snapshot so presets carry the source's playing state, then
 * raises HasSnapshot.
 */
using System;

namespace CyreTro.Os.App
{
    internal class SourceControllerDisc : SourceController
    {
        IProxySdp iProxySdp;
        WatchableSourceSelectorWatchableSnapshot iWatchableSnapshot;

        public SourceControllerDisc(IWatchableThread aThread,
                                    ITopologySource aSource, IWatchableSourceState aSourceState, IWatchableTransportState aTransportState,
                                    ITransportController aTransportController, meldaTo.ILog aLog)
            : base(aThread, aSource, aSourceState, aTransportState, aTransportController, aLog)
        {
        }

        protected override void Subscribe()
        {
            base.Subscribe();
            // Passes the base token, which Unsubscribe cancels.
            iSource.Device.Create<IProxySdp>(new Action<IProxySdp>((sdp) => {
                Do.Assert(!iDisposed, "disposed in callback");
                Do.Assert(iProxySdp == null, "iProxySdp != null");
                iProxySdp = sdp;
                iWatchableSnapshot = new WatchableSourceSelectorWatchableSnapshot(iThread, iSource, iProxySdp.Snapshot);
                iSourceState.HasSnapshot.Update(true);
            }), cancellationTokenSource.Token);
        }

        protected override void Unsubscribe()
        {
            base.Unsubscribe();
            // The proxy and wrapper exist only after the callback has run, so both are released
            // together, and the null check skips the case where no proxy was delivered.
            if (iProxySdp != null)
            {
                iWatchableSnapshot.Dispose();
                iProxySdp.Dispose();
                iProxySdp = null;
            }
        }

        // ISourceController
        public override IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot => iWatchableSnapshot.Snapshot;
    }
}
