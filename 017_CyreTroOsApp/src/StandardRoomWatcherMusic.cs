/*
 * Finds the room's playlist source and creates its playlist proxy asynchronously. Once the proxy
 * arrives, it exposes the proxy's repeat, shuffle, transport and snapshot state plus a playlist
 * writer. Every change to the source list disables the watcher, tears down the proxy and starts
 * again, so members that read iProxy only work after Enabled turns true. DeleteProxy is the one
 * teardown path, used on update, on going inactive and on disposal. The cancellation source,
 * proxy, snapshot and writer are set up together and cleared together.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using meldaTo;

namespace CyreTro.Os.App
{
    /// <summary>
    /// This class watches everything in the Room that's related to the playlist (music queue).
    /// </summary>
    public class StandardRoomWatcherMusic : StandardRoomWatcher, IDisposableStandardRoomWatcherMusic
    {
        public StandardRoomWatcherMusic(IStandardRoom aRoom, ILog aLog)
            : base(aRoom, aLog)
        {
            // One tag manager lives as long as the watcher and is handed to every playlist writer
            // it creates.
            iTagManager = new TagManager();

            iSources.AddWatcher(this);
        }

        public override void Dispose(bool aDisposing)
        {
            base.Dispose(aDisposing);

            if (aDisposing)
            {
                // Teardown runs before iDisposed is set; the Create callback asserts that
                // iDisposed is still false.
                DeleteProxy();

                iDisposed = true;
            }
        }

        // IStandardRoomWatcherMusic; all but PlaylistWriter need the playlist proxy, so are read
        // once Enabled is true.

        public IStandardPlaylistWriter PlaylistWriter
        {
            get
            {
                using (iDisposeHandler.Lock())
                {
                    return iPlaylistWriter;
                }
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

        public string ProtocolInfo
        {
            get
            {
                using (iDisposeHandler.Lock())
                {
                    return iProxy.ProtocolInfo;
                }
            }
        }

        public IWatchable<bool> Repeat
        {
            get
            {
                using (iDisposeHandler.Lock())
                {
                    return iProxy.Repeat;
                }
            }
        }

        public void SetRepeat(bool aValue)
        {
            using (iDisposeHandler.Lock())
            {
                iProxy.SetRepeat(aValue);
            }
        }

        public IWatchable<bool> Shuffle
        {
            get
            {
                using (iDisposeHandler.Lock())
                {
                    return iProxy.Shuffle;
                }
            }
        }

        public void SetShuffle(bool aValue)
        {
            using (iDisposeHandler.Lock())
            {
                iProxy.SetShuffle(aValue);
            }
        }

        public IWatchable<int> InfoCurrentIndex
        {
            get
            {
                using (iDisposeHandler.Lock())
                {
                    return iProxy.InfoCurrentIndex;
                }
            }
        }

        public IWatchable<uint> Id
        {
            get
            {
                using (iDisposeHandler.Lock())
                {
                    return iProxy.Id;
                }
            }
        }

        public IWatchable<string> TransportState
        {
            get
            {
                using (iDisposeHandler.Lock())
                {
                    return iProxy.TransportState;
                }
            }
        }

        // StandardRoomWatcher

        protected override void OnSetInactive()
        {
            using (iDisposeHandler.Lock())
            {
                DeleteProxy();
            }
        }

        protected override void EvaluateEnabledOpen(IEnumerable<ITopologySource> aValue)
        {
            // Starts disabled; nothing has been created yet on open, so no teardown is needed
            // before evaluating.
            SetEnabled(false);
            EvaluateEnabled(aValue);
        }

        protected override void EvaluateEnabledUpdate(IEnumerable<ITopologySource> aValue, IEnumerable<ITopologySource> aPrevious)
        {
            SetEnabled(false);
            // Even when the same playlist source is still present, the old proxy is deleted and a
            // new one is created, and the watcher stays disabled until it arrives.
            DeleteProxy();
            EvaluateEnabled(aValue);
        }

        /// <summary>
        /// Like radio, only visible playlist sources count, and the one whose name sorts first is
        /// chosen so the pick is stable.
        /// </summary>
        private void EvaluateEnabled(IEnumerable<ITopologySource> aValue)
        {
            // OrderBy uses the default string comparison on Name, so with visible playlist sources
            // "Kitchen B" and "Kitchen A", "Kitchen A" is chosen. An invisible playlist source is
            // never picked.
            ITopologySource playlist = aValue.Where(s => s.Visible && s.IsPlaylistSource()).OrderBy(s => s.Name).FirstOrDefault();

            if (playlist != null)
            {
                // These hold because this is reached only after open, when nothing exists yet, or
                // after DeleteProxy, which leaves both null.
                Do.Assert(iProxy == null);
                Do.Assert(iCancellationTokenSource == null);
                iCancellationTokenSource = new CancellationTokenSource();

                // Asynchronous Create() call to ensure network thread not blocked on proxy
                // creation during SSDP responses.
                playlist.Device.Create<IProxyPlaylist>((proxy) =>
                {
                    Do.Assert(!iDisposed, "disposed in callback");
                    Do.Assert(iProxy == null, "playlist proxy != null in callback");
                    iProxy = proxy;

                    // The snapshot and writer are built from the proxy before Enabled is raised,
                    // so anything reacting to Enabled finds them set.
                    iWatchableSnapshot = new WatchableSourceSelectorWatchableSnapshot(iNetwork, playlist, proxy.Snapshot);
                    iPlaylistWriter = new StandardPlaylistWriter(iTagManager, proxy, iLog);

                    SetEnabled(true);
                    // With a playlist source, the watcher becomes active only when the proxy
                    // arrives; without one, SetActive runs at once and Enabled stays false.
                    SetActive();
                }, iCancellationTokenSource.Token);
            }
            else
            {
                SetActive();
            }
        }

        /// <summary>
        /// Cancel comes first so a Create still in flight is stopped; the snapshot goes before the
        /// proxy it wraps.
        /// </summary>
        private void DeleteProxy()
        {
            iCancellationTokenSource?.Cancel();
            iCancellationTokenSource?.Dispose();
            iCancellationTokenSource = null;

            iPlaylistWriter = null;

            iWatchableSnapshot?.Dispose();
            iWatchableSnapshot = null;

            iProxy?.Dispose();
            iProxy = null;
        }

        private readonly ITagManager iTagManager;

        private bool iDisposed;

        /// <summary>
        /// Null until the Create callback runs and again after DeleteProxy; the properties above
        /// read it without a null check.
        /// </summary>
        private IProxyPlaylist iProxy;
        /// <summary>
        /// Cancelled by DeleteProxy to stop a pending Create when the source list changes, the
        /// watcher goes inactive or it is disposed.
        /// </summary>
        private CancellationTokenSource iCancellationTokenSource;
        private WatchableSourceSelectorWatchableSnapshot iWatchableSnapshot;
        private StandardPlaylistWriter iPlaylistWriter;
    }
}
