/*
 * Serves a browse session over cloud playlists: List with the playlist tag fetches playlist
 * summaries, and Browse of a playlist datum fetches that playlist's items, both through the
 * client. Each request cancels the one before through a fresh linked token source. CreateSnapshot
 * then resubscribes to the change watcher and runs DoCreateSnapshot, which wraps the result in a
 * watchable snapshot stored for the Snapshot property. The client reports each playlist version to
 * ComparePlaylistVersion, and a new version signals the watcher, which reruns the latest fetch.
 * Public calls assert the watchable thread, and results and errors are scheduled back onto it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using CyreTro.CloudPlaylist.Clients;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

using ixsaTor = CyreTro.CloudPlaylist.Models;

namespace CyreTro.CloudPlaylist.MediaEndpoint
{
    public class CloudPlaylistMediaEndpointSession : IMediaEndpointSession
    {
        private readonly CloudPlaylistMediaDatumFactory factory;
        private readonly ITagManager tagManager;
        private readonly IWatchableThread watchableThread;
        private readonly ILocalisation localisation;
        private readonly CloudPlaylistClient client;
        private readonly CancellationToken sessionCancellationToken;
        private readonly DisposeHandler disposeHandler;
        /// <summary>
        /// Signals on this watcher rerun whichever fetch CreateSnapshot subscribed last, and
        /// ComparePlaylistVersion also raises signals on it.
        /// </summary>
        private readonly jalteZo.IManualTriggeredCloudPlaylistWatcher changeWatcher;

        /// <summary>
        /// Replaced by List and Browse on every request and linked to the session token, so
        /// cancelling it drops only the current request, while cancelling the session token drops
        /// all of them.
        /// </summary>
        private CancellationTokenSource sesssionCancellationTokenSource;
        private Action<Exception> errorAction;
        private IDisposable changeWatcherSubscription;
        private IWatchableSnapshot<IMediaDatum> snapshot;
        /// <summary>
        /// Last playlist version seen by ComparePlaylistVersion, kept across requests for the life
        /// of the session.
        /// </summary>
        private Guid currentPlaylistVersion = Guid.Empty;

        /// <summary>
        /// Id given to the container datum built by CreateListRootDatum.
        /// </summary>
        private readonly string kRoot = "root";

        /// <summary>
        /// Stays empty, in line with Sort, Filter, Match, Search and Link all throwing.
        /// </summary>
        public IReadOnlyList<EMediaEndpointSessionCapabilities> Capabilities { get; private set; } = Array.Empty<EMediaEndpointSessionCapabilities>();
        public IReadOnlyList<ITag> SortingOptions { get; private set; } = Array.Empty<ITag>();


        internal CloudPlaylistMediaEndpointSession(
            ITagManager tagManager, 
            IWatchableThread watchableThread,
            CloudPlaylistClient client,
            ILocalisation localisation, 
            CancellationToken cancellationToken,
            CloudPlaylistMediaDatumFactory factory,
            jalteZo.IManualTriggeredCloudPlaylistWatcher changeWatcher)
        {
            this.tagManager = tagManager;
            this.watchableThread = watchableThread;
            this.client = client;
            disposeHandler = new DisposeHandler();
            this.localisation = localisation;
            sessionCancellationToken = cancellationToken;
            this.factory = factory;
            this.changeWatcher = changeWatcher;
        }

        /// <summary>
        /// Zero because this session offers no sorting or filtering.
        /// </summary>
        public int MaxItemCountForSortingAndFiltering => 0;

        public bool Sort(ITag tag)
        {
            throw new InvalidOperationException("Sorting is not available on this session");
        }

        public bool Filter(string query)
        {
            throw new InvalidOperationException("Filtering is not available on this session");
        }

        public Action<Exception> Error { set { errorAction = value; } }

        public IWatchableSnapshot<IMediaDatum> Snapshot
        {
            get
            {
                using (disposeHandler.Lock())
                {
                    return snapshot;
                }
            }
        }

        public void List(ITag tag, Action callback)
        {
            watchableThread.Assert();

            // Only the playlist tag is handled; any other tag falls through to the assertion and
            // nothing is fetched.
            if (tag == tagManager.Playlist.Playlist)
            {
                // Cancelling the previous source first means a late result from an earlier request
                // finds its token cancelled in DoCreateSnapshot and is dropped, so it cannot
                // overwrite this request's snapshot.
                sesssionCancellationTokenSource?.Cancel();
                sesssionCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(sessionCancellationToken);
                var token = sesssionCancellationTokenSource.Token;

                ListPlaylists(token, callback);
                return;
            }

            Do.Assert(false, "CloudPlaylistMediaEndpointSession given an invlaid tag to 'list'");
        }


        public void Browse(IMediaDatum mediaDatum, Action callback, bool fromTrackCollector = false)
        {
            watchableThread.Assert();

            // The previous request is cancelled even when the datum turns out not to be a
            // playlist, and in that case nothing new is fetched.
            sesssionCancellationTokenSource?.Cancel();
            sesssionCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(sessionCancellationToken);
            var token = sesssionCancellationTokenSource.Token;

            if (mediaDatum.Type.Contains(tagManager.Playlist.Playlist))
            {
                if (mediaDatum != null)
                {
                    // The playlist tag's value is later parsed as a Guid; a value that is not a
                    // Guid makes the Guid constructor throw FormatException when the fetch
                    // function runs.
                    var playlistId = mediaDatum[tagManager.Playlist.Playlist].Value;

                    var itemFormat = ixsaTor.EGroupedPlayableItemFormat.ItemsOnly;

                    Func<Task<ISnapshot<ixsaTor.IGroupedPlayableItem>>> asyncSnapshot = () =>
                    {
                        // ComparePlaylistVersion is handed to the client so each fetch can report
                        // the playlist's current version back to this session.
                        return client.GetPlaylistWindowItemsOnly(new Guid(playlistId), itemFormat,
                            token, ComparePlaylistVersion);
                    };

                    Func<ixsaTor.IGroupedPlayableItem, IMediaDatum> factoryFunction =
                        (groupedPlayableItem) =>
                        {
                            // Each item datum gets the browsed playlist datum as its parent.
                            var item = factory.CreateGroupedPlayableItemMediaDatum(mediaDatum, groupedPlayableItem);
                            return item;
                        };

                    CreateSnapshot(asyncSnapshot, factoryFunction, token, null, CreateSnapshotCallback(callback));
                    return;
                }
                Do.Assert(false);
            }
        }


        private void ListPlaylists(CancellationToken cancellationToken, Action callback)
        {
            Func<Task<ISnapshot<ixsaTor.IPlaylistSummary>>> asyncSnapshot =
                () => client.GetPlaylists(sessionCancellationToken);

            // Summaries hang under a container datum whose type and name are both the Playlists
            // root name.
            var listRootDatum = CreateListRootDatum(ECloudPlaylistBrowseRoot.Playlists.ToString());
            Func<ixsaTor.IPlaylistSummary, IMediaDatum> factoryFunction =
                (playlistSummary) => factory.CreatePlaylistSummaryMediaDatum(listRootDatum, playlistSummary);

            CreateSnapshot(asyncSnapshot, factoryFunction, cancellationToken, null, CreateSnapshotCallback(callback));
        }


        private void CreateSnapshot<T>(
            Func<Task<ISnapshot<T>>> snapshotFunction,
            Func<T, IMediaDatum> factoryFunction,
            CancellationToken cancellationToken,
            IEnumerable<ITag> favouritesToWatch,
            Action<IWatchableSnapshot<IMediaDatum>> callback)
        {
            // Scheduling keeps the subscription swap on the watchable thread, and WhenNotDisposed
            // skips the work if the session was disposed before it ran.
            watchableThread.Schedule(() =>
            {
                disposeHandler.WhenNotDisposed(() =>
                {
                    // The old subscription is dropped so change signals refetch only the newest
                    // request, not every request made so far.
                    changeWatcherSubscription?.Dispose();
                    changeWatcherSubscription = null;

                    // Each watcher signal, including those raised by ComparePlaylistVersion,
                    // reruns the same fetch with the same token and callback, so a newer result
                    // replaces the stored snapshot.
                    changeWatcherSubscription = changeWatcher.WhenCloudPlaylistsChange
                        .Subscribe((_) => { DoCreateSnapshot(snapshotFunction, factoryFunction, cancellationToken, callback, false); });

                    DoCreateSnapshot(snapshotFunction, factoryFunction, cancellationToken, callback, false);
                });
            });
        }

        /// <summary>
        /// Runs one fetch: a result is handed back on the watchable thread as a watchable snapshot,
        /// and a fault goes to OnError. With retryOnChanged set, the last delegate given to
        /// WatchableSnapshot schedules this same fetch again unless the token has been cancelled.
        /// </summary>
        private void DoCreateSnapshot<T>(
            Func<Task<ISnapshot<T>>> snapshotFunction,
            Func<T, IMediaDatum> factoryFunction,
            CancellationToken cancellationToken,
            Action<IWatchableSnapshot<IMediaDatum>> callback,
            bool retryOnChanged)
        {
            var snapshotTask = snapshotFunction();

            // Passing the request token with OnlyOnRanToCompletion skips this continuation when
            // the fetch faults or is cancelled, or when the token is cancelled before the fetch
            // finishes.
            snapshotTask
                .ContinueWith(task =>
                {
                    watchableThread.Schedule(() =>
                    {
                        // Checked again after the hop back to the watchable thread, because a
                        // newer List or Browse may have cancelled this request while the task ran.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return;
                        }

                        // A null result yields no snapshot, and the caller's callback is not
                        // called.
                        if (task.Result != null)
                        {
                            callback(new WatchableSnapshot<T>(watchableThread,
                                task.Result,
                                factoryFunction,
                                OnError, () =>
                                {
                                    if (retryOnChanged)
                                    {
                                        watchableThread.Schedule(() =>
                                        {
                                            if (!cancellationToken.IsCancellationRequested)
                                            {
                                                DoCreateSnapshot(snapshotFunction, factoryFunction, cancellationToken, callback, false);
                                            }
                                        });
                                    }
                                }));
                        }
                    });
                }, cancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);

            // Covers the other outcomes: a cancelled fetch reports nothing, and a faulted one
            // reports its first inner exception unless the request was cancelled meanwhile.
            snapshotTask
                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        var exception = t.Exception;
                        if (!cancellationToken.IsCancellationRequested)
                        {
                            OnError(exception.InnerException);
                        }
                    }
                }, TaskContinuationOptions.NotOnRanToCompletion);
        }

        public void Match(ITag tag, string value, Action callback)
        {
            throw new InvalidOperationException("Matching is not available on this session");
        }

        public void Search(string value, Action action)
        {
            throw new InvalidOperationException("Searching is not available on this session");
        }

        public void Link(ITag tag, string value, Action action)
        {
            throw new InvalidOperationException("Linking is not available on this session");
        }

        /// <summary>
        /// Errors are moved onto the watchable thread and dropped after disposal; the handler
        /// receives the base exception, the innermost cause rather than any wrapper around it.
        /// </summary>
        private void OnError(Exception exception)
        {
            watchableThread.Schedule(() =>
            {
                disposeHandler.WhenNotDisposed(() =>
                {
                    errorAction?.Invoke(exception.GetBaseException());
                });
            });
        }


        private Action<IWatchableSnapshot<IMediaDatum>> CreateSnapshotCallback(Action callback)
        {
            // Runs on the watchable thread and stores the new snapshot before calling the caller's
            // callback, so that callback can read it through Snapshot.
            return (aSnapshot) =>
            {
                watchableThread.Assert();
                snapshot = aSnapshot;
                callback();
            };
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Must run on the watchable thread. Disposing the handler first makes work guarded
                // by WhenNotDisposed skip, then the change subscription is removed and the current
                // request is cancelled.
                watchableThread.Assert();
                disposeHandler.Dispose();
                changeWatcherSubscription?.Dispose();
                changeWatcherSubscription = null;
                if (sesssionCancellationTokenSource != null)
                {
                    sesssionCancellationTokenSource.Cancel();
                    sesssionCancellationTokenSource = null;
                }
            }
        }

        IMediaDatum CreateListRootDatum(String rootType)
        {
            // The root container has no parent and uses kRoot as its id.
            return factory.CreateContainerMediaDatum(null, kRoot, rootType, rootType);
        }

        /// <summary>
        /// Returns true when newVersion equals the stored version, and stores newVersion either
        /// way. Example: with A stored, a report of B returns false, stores B and signals the
        /// watcher, which refetches; that refetch reports B, returns true and signals nothing, so a
        /// steady version does not loop.
        /// </summary>
        private bool ComparePlaylistVersion(Guid newVersion)
        {
            var result = newVersion == currentPlaylistVersion;

            currentPlaylistVersion = newVersion;
            if (!result)
            {
                changeWatcher.SignalChange();
            }

            return result;
        }
    }
}
