/*
 * Answers browse and search requests by fetching Airable objects through the client and turning
 * them into snapshots of media data. Browse and Match each reset the shared cancellation source,
 * build a SnapshotTaskFactory that fetches and converts a result, and pass it to
 * CreateSnapshotCallback. That method drops the previous request's favourites and playlist
 * subscriptions and subscribes again, so each change refetches the current container, then runs
 * the factory once. UpdateSnapshot either reports the base exception through Error or replaces
 * Snapshot and schedules the caller's callback on the watchable thread. Sorting, filtering, List,
 * Search and Link all throw.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Airable.V1.Objects;
using Airable.V2.Objects;
using meldaTo;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using Action = System.Action;

namespace Airable.MediaEndpoint
{
    internal class AirableMediaEndpointSession : IMediaEndpointSession, IDisposable
    {
        private readonly ILog log;

        private readonly IAirableClient client;

        private readonly ITagManager tagManager;

        private readonly IWatchableThread thread;

        /// <summary>
        /// Used by WhenNotDisposed and ScheduleWhenNotDisposed to gate subscription setup and
        /// callbacks; Dispose disposes it before anything else.
        /// </summary>
        private readonly DisposeHandler disposeHandler;

        private readonly IAirableMediaDatumFactory datumFactory;

        private readonly IAirableFavouritesManager favouritesManager;

        private readonly IAirablePlaylistManager playlistManager;

        /// <summary>
        /// One source shared by every request: Browse and Match call Reset first, and
        /// CreateSnapshotCallback then captures its Token for that request's refresh closure.
        /// </summary>
        private readonly ResetableCancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Only these five tags are accepted by Match; each maps a tag object from tagManager to
        /// the matching client search method.
        /// </summary>
        private readonly IReadOnlyDictionary<ITag, SearchHandlerFactory> searchHandlers;

        /// <summary>
        /// Together with favouritesSubscription, refetches the container of the latest request;
        /// both are disposed and replaced on every Browse or Match.
        /// </summary>
        private IDisposable playlistSubscription;

        private IDisposable favouritesSubscription;

        private delegate Task<IAirableObject> SearchHandlerFactory(string value, CancellationToken cancellationToken);

        private delegate Task<ISnapshot<IMediaDatum>> SnapshotTaskFactory(CancellationToken cancellationToken);

        /// <summary>
        /// Empty capabilities, no sorting options and a limit of 0 agree with Sort and Filter
        /// always throwing.
        /// </summary>
        public IReadOnlyList<EMediaEndpointSessionCapabilities> Capabilities { get; private set; } = new EMediaEndpointSessionCapabilities[0];

        public IReadOnlyList<ITag> SortingOptions { get; private set; } = new ITag[0];

        public int MaxItemCountForSortingAndFiltering { get; } = 0;

        public bool Sort(ITag tag)
        {
            throw new InvalidOperationException("Sorting is not available on this session");
        }

        public bool Filter(string query)
        {
            throw new InvalidOperationException("Filtering is not available on this session");
        }

        /// <summary>
        /// Write-only hook; it may be left null, so every call site uses ?.Invoke.
        /// </summary>
        public Action<Exception> Error { private get; set; }

        public IWatchableSnapshot<IMediaDatum> Snapshot { get; private set; }

        public AirableMediaEndpointSession(ILog log, IAirableClient client, ITagManager tagManager, IWatchableThread thread, IAirableMediaDatumFactory datumFactory, IAirableFavouritesManager favouritesManager, IAirablePlaylistManager playlistManager)
        {
            this.log = log;
            this.client = client;
            this.thread = thread;
            this.tagManager = tagManager;
            this.datumFactory = datumFactory;
            this.playlistManager = playlistManager;
            this.favouritesManager = favouritesManager;
            this.disposeHandler = new DisposeHandler();

            this.searchHandlers = new Dictionary<ITag, SearchHandlerFactory>
            {
                { tagManager.Audio.Album, client.SearchAlbums },
                { tagManager.Audio.Artist, client.SearchArtists },
                { tagManager.Audio.Track, client.SearchTracks },
                { tagManager.Playlist.Playlist, client.SearchPlaylists },
                { tagManager.Radio.Station, client.SearchRadio },
            };

            this.cancellationTokenSource = new ResetableCancellationTokenSource();
        }

        /// <summary>
        /// Three cases: a null datum loads the root browse tree, a datum without a link gives an
        /// empty snapshot, and any other datum fetches the object behind its link.
        /// fromTrackCollector only matters for non-paging V2 artist results in
        /// CreateSnapshotFromResult.
        /// </summary>
        public void Browse(IMediaDatum datum, Action action, bool fromTrackCollector = false)
        {
            this.cancellationTokenSource.Reset();

            SnapshotTaskFactory snapshotTaskFactory = null;

            if (datum == null)
            {
                snapshotTaskFactory = ct =>
                {
                    // NotOnCanceled means a cancelled fetch cancels this continuation. A failed
                    // fetch rethrows from t.Result, so this continuation faults and the error is reported.
                    return this.client.GetRootBrowseTree(ct).ContinueWith(t => CreateSnapshotFromList(t.Result, this.datumFactory),
                        ct,
                        TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled,
                        TaskScheduler.Default);
                };
            }
            else
            {
                // The ?. sends both a missing tag value and a null Value to the empty-snapshot
                // branch.
                var itemLink = datum[this.tagManager.Browse.Link]?.Value;
                if (itemLink == null)
                {
                    this.log.With("AirableMediaEndpointSession", "Browse-" + this.client.ServiceId).Write($"Item (Id: {datum.Id}) has no browsable link. Assuming it doesn't exist.");
                    // The empty case still goes through CreateSnapshotCallback, so subscriptions
                    // are renewed and the callback runs as for a real fetch.
                    snapshotTaskFactory = _ => Task.FromResult(CreateEmptySnapshot());
                }
                else
                {
                    snapshotTaskFactory = ct =>
                    {
                        return this.client.GetObject(itemLink, ct).ContinueWith(t => CreateSnapshotFromResult(t.Result, this.tagManager, this.client, this.datumFactory, fromTrackCollector),
                            ct,
                            TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled,
                            TaskScheduler.Default);
                    };
                }
            }

            Do.Assert(snapshotTaskFactory != null, "FetchTaskFactory has not been set.");
            CreateSnapshotCallback(snapshotTaskFactory, action);
        }

        /// <summary>
        /// An unknown or null tag fails the assertions; otherwise value is passed unchanged to the
        /// client search method registered for that tag.
        /// </summary>
        public void Match(ITag tag, string value, Action action)
        {
            this.cancellationTokenSource.Reset();

            Do.Assert(tag != null, "No search tag provided.");
            Do.Assert(this.searchHandlers.ContainsKey(tag), "Unknown search type.");

            var fetchTask = this.searchHandlers[tag];
            Do.Assert(fetchTask != null, "Null search handler.");

            var snapshotTaskFactory = new SnapshotTaskFactory(ct =>
            {
                // Search results are converted like browsed objects, but fromTrackCollector is
                // always false here, so the artist special case never applies.
                return fetchTask.Invoke(value, ct).ContinueWith(t => CreateSnapshotFromResult(t.Result, this.tagManager, this.client, this.datumFactory, false),
                    ct,
                    TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled,
                    TaskScheduler.Default);
            });

            CreateSnapshotCallback(snapshotTaskFactory, action);
        }

        public void List(ITag aTag, Action aAction)
        {
            throw new NotSupportedException();
        }

        public void Search(string aValue, Action aAction)
        {
            throw new NotSupportedException();
        }

        public void Link(ITag aTag, string aValue, Action aAction)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The token is captured once, so every refresh triggered later by a subscription checks
        /// the token of the request that created it.
        /// </summary>
        private void CreateSnapshotCallback(SnapshotTaskFactory snapshotTaskFactory, Action successCallback)
        {
            var cancellationToken = this.cancellationTokenSource.Token;

            // Disposing before resubscribing stops changes from refreshing the container of an
            // earlier request.
            this.playlistSubscription?.Dispose();
            this.playlistSubscription = null;

            this.favouritesSubscription?.Dispose();
            this.favouritesSubscription = null;

            Action refreshContainer = () =>
            {
                if (!cancellationToken.IsCancellationRequested)
                {
                    // A cancelled fetch skips UpdateSnapshot, while a faulted fetch still reaches
                    // it and is reported as an error.
                    snapshotTaskFactory(cancellationToken).ContinueWith(t => UpdateSnapshot(t, successCallback),
                        cancellationToken,
                        TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled,
                        TaskScheduler.Default);
                }
            };

            // Subscriptions and the first fetch happen only while the session is not disposed.
            this.disposeHandler.WhenNotDisposed(() =>
            {
                this.favouritesSubscription = this.favouritesManager.WhenFavouritesChange.Subscribe(_ => refreshContainer());

                // playlistManager may be null and is checked; favouritesManager is used without a
                // check.
                if (playlistManager != null)
                    this.playlistSubscription = this.playlistManager.WhenPlaylistsChanged.Subscribe(_ => refreshContainer());

                // The first fetch runs after both subscriptions exist, so a change arriving during
                // that fetch triggers another refresh.
                refreshContainer();
            });
        }

        /// <summary>
        /// Runs as a continuation on the default scheduler, so Snapshot is assigned there, while
        /// Error and successCallback are scheduled onto the watchable thread.
        /// </summary>
        private void UpdateSnapshot(Task<ISnapshot<IMediaDatum>> snapshotTask, Action successCallback)
        {
            if (snapshotTask.IsFaulted)
            {
                // GetBaseException unwraps the AggregateException chain of the continuations and
                // yields the innermost exception, such as the one the client threw.
                this.thread.ScheduleWhenNotDisposed(this.disposeHandler, () => Error?.Invoke(snapshotTask.Exception.GetBaseException()));
            }
            else
            {
                this.Snapshot = new WatchableSnapshot<IMediaDatum>(this.thread, snapshotTask.Result, x => x, ex => Error?.Invoke(ex), successCallback);
                this.thread.ScheduleWhenNotDisposed(this.disposeHandler, successCallback);
            }
        }

        /// <summary>
        /// V1 and V2 browsable objects are handled alike except for the placeholder string handed
        /// to PagingAirableSnapshot. Any other object, including null, gives an empty snapshot.
        /// </summary>
        private static ISnapshot<IMediaDatum> CreateSnapshotFromResult(IAirableObject obj, ITagManager tagManager, IAirableClient client, IAirableMediaDatumFactory datumFactory, bool fromTrackCollector)
        {
            if (obj is Airable.V1.Objects.IBrowsableAirableObject ver1Browsable)
            {
                // When BrowseContent is null, the ?. chain passes null entries and
                // CreateSnapshotFromList returns an empty list.
                return ver1Browsable.BrowseContent == null || !ver1Browsable.BrowseContent.CanPage
                    ? CreateSnapshotFromList(ver1Browsable?.BrowseContent?.Entries, datumFactory)
                    : new PagingAirableSnapshot(client, tagManager, ":value:", ver1Browsable.BrowseContent, datumFactory, PagingAirableSnapshot.Mode.Range);
            }
            else if (obj is Airable.V2.Objects.IBrowsableAirableObject ver2Browsable)
            {
                if (ver2Browsable.BrowseContent == null || !ver2Browsable.BrowseContent.CanPage)
                {
                    // For an artist opened from the track collector, only the first directory
                    // entry is shown. For example, entries [track, directory, directory] give a
                    // one-item snapshot holding the entry at position 1, created with index 0.
                    // Without a directory entry, all entries are listed.
                    if (obj.ItemType == "artist" && fromTrackCollector)
                    {
                        var entries = ver2Browsable?.BrowseContent?.Entries ?? Array.Empty<IAirableObject>();
                        if (entries.Count == 0)
                        {
                            return CreateEmptySnapshot();
                        }

                        for (int i = 0; i < entries.Count; i++)
                        {
                            var entry = entries[i];
                            if (entry.ItemType == "directory")
                            {
                                return CreateSnapshotFromList(new[] { entry }, datumFactory);
                            }
                        }
                    }

                    return CreateSnapshotFromList(ver2Browsable?.BrowseContent?.Entries, datumFactory);
                }

                // Content that can page is wrapped in a paging snapshot instead of being listed at
                // once.
                return new PagingAirableSnapshot(client, tagManager, "%value%", ver2Browsable.BrowseContent, datumFactory, PagingAirableSnapshot.Mode.Range);
            }

            return CreateEmptySnapshot();
        }

        private static ISnapshot<IMediaDatum> CreateEmptySnapshot()
        {
            // A null factory is acceptable because the loop never runs for zero items.
            return CreateSnapshotFromList(new IAirableObject[] { }, null);
        }

        /// <summary>
        /// Null items count as zero. Each datum is created with its position in the list as its
        /// index.
        /// </summary>
        private static ISnapshot<IMediaDatum> CreateSnapshotFromList(IReadOnlyList<IAirableObject> items, IAirableMediaDatumFactory datumFactory)
        {
            var itemCount = items?.Count ?? 0;
            var data = new List<IMediaDatum>(itemCount);
            for (var i = 0; i < itemCount; i++)
            {
                data.Add(datumFactory.CreateContainer(items[i], i));
            }
            return new ListSnapshot<IMediaDatum>(data);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The dispose handler is disposed first, then the cancellation source, then both
        /// subscriptions are released and cleared.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.disposeHandler.Dispose();
                this.cancellationTokenSource.Dispose();

                this.favouritesSubscription?.Dispose();
                this.favouritesSubscription = null;

                this.playlistSubscription?.Dispose();
                this.playlistSubscription = null;
            }
        }
    }
}
