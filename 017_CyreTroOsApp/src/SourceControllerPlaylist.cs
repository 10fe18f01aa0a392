/*
 * Playlist source controller: it subscribes to a playlist proxy from the device, exposes its
 * presets through a source-aware snapshot wrapper, and publishes next-track info, which it hides
 * while shuffle is on.
 */
using System;

namespace CyreTro.Os.App
{
    internal class SourceControllerPlaylist : SourceController
    {
        IProxyPlaylist iPlaylist;
        WatchableSourceSelectorWatchableSnapshot iWatchableSnapshot;
        IDisposable iWatcherInfoNext;
        IDisposable iWatcherShuffle;

        public SourceControllerPlaylist(IWatchableThread aThread,
                                        ITopologySource aSource, IWatchableSourceState aSourceState, IWatchableTransportState aTransportState,
                                        ITransportController aTransportController, meldaTo.ILog aLog)
            : base(aThread, aSource, aSourceState, aTransportState, aTransportController, aLog)
        {
        }

        protected override void Subscribe()
        {
            base.Subscribe();
            iSource.Device.Create<IProxyPlaylist>(new Action<IProxyPlaylist>((playlist) => {
                Do.Assert(!iDisposed, "disposed in callback");
                Do.Assert(iPlaylist == null, "iPlaylist != null");
                iPlaylist = playlist;
                iWatchableSnapshot = new WatchableSourceSelectorWatchableSnapshot(iThread, iSource, playlist.Snapshot);
                // Next-track info shows only when shuffle is off and the playlist enables it; for
                // example, Shuffle true with InfoNext enabled gives false.
                Func<bool> hasInfoNext = () =>
                {
                    return !iTransportState.Shuffle.Value && iPlaylist.InfoNext.Value.Enabled;
                };
                // Both watchers recompute the same flag, since a change to either shuffle or
                // InfoNext can flip it.
                iWatcherInfoNext = iPlaylist.InfoNext.CreateWatcher(info =>
                {
                    iSourceState.HasInfoNext.Update(hasInfoNext());
                    iSourceState.InfoNext.Update(info);
                });
                iWatcherShuffle = iTransportState.Shuffle.CreateWatcher(state =>
                {
                    iSourceState.HasInfoNext.Update(hasInfoNext());
                });
                // HasSnapshot is raised last, after the wrapper and both watchers are in place.
                iSourceState.HasSnapshot.Update(true);
            }), cancellationTokenSource.Token);
        }

        protected override void Unsubscribe()
        {
            base.Unsubscribe();
            // The watchers read iPlaylist, so they are disposed before the proxy is released and
            // set to null.
            if (iPlaylist != null)
            {
                iWatcherInfoNext.Dispose();
                iWatcherShuffle.Dispose();
                iWatchableSnapshot.Dispose();
                iPlaylist.Dispose();
                iPlaylist = null;
            }
        }

        // ISourceController
        public override IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot => iWatchableSnapshot.Snapshot;
    }
}
