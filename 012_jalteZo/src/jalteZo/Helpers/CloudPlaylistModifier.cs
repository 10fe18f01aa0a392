/*
 * Turns playlist edits (create, rename, clear, delete, add, remove, move) given as media metadata
 * into calls on a cloud playlist client, and turns the playlist summaries it returns back into
 * media datums. Every operation first takes a token from one shared linked cancellation source,
 * then converts its inputs through the data-object factory. Every operation except create returns
 * a failed result at once, with no server call, when the container's summary lacks an id or
 * version. On a completed call the continuation builds the response datum, may write the new
 * version onto the caller's container, and invokes the snapshot callback. Dispose cancels that
 * shared source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using meldaTo;
using CyreTro.CloudPlaylist.Clients;
using CyreTro.CloudPlaylist.MediaEndpoint;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace jalteZo.Helpers
{
    public class CloudPlaylistModifier : ICloudPlaylistModifier, IDisposable
    {
        /// <summary>
        /// Shared by both factories and also supplies the tag keys that later operations write onto
        /// the caller's container.
        /// </summary>
        private readonly ITagManager tagManager;
        private readonly CloudPlaylistClient client;
        private readonly CloudPlaylistMediaDatumFactory factory;
        private readonly CloudPlaylistDataObjectFactory dataObjectFactory;
        /// <summary>
        /// Invoked from continuations after a client call has run, so the owner can take a fresh
        /// snapshot of playlist state.
        /// </summary>
        private readonly Action triggerNewSnapshotCallback;
        private readonly ILog log;

        /// <summary>
        /// Caller-supplied outer token; it is only linked into a source lazily, on the first
        /// operation.
        /// </summary>
        private CancellationToken cancellationToken;
        /// <summary>
        /// Stays null until an operation runs, then is reused by every later operation; Dispose of
        /// an instance that never ran an operation does nothing.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Both factories are built here from the tag manager; the datum factory's browse support
        /// is bound to the cloud playlist endpoint id.
        /// </summary>
        public CloudPlaylistModifier(ITagManager tagManager, CloudPlaylistClient client, CancellationToken cancellationToken, ILog log, Action triggerNewSnapshotCallback)
        {
            this.tagManager = tagManager;
            this.client = client;
            this.cancellationToken = cancellationToken;
            this.log = log;
            this.triggerNewSnapshotCallback = triggerNewSnapshotCallback;

            factory = new CloudPlaylistMediaDatumFactory(this.tagManager, new BrowseTreeSupport(CloudPlaylistMediaEndpoint.kId, this.tagManager));
            dataObjectFactory = new CloudPlaylistDataObjectFactory(this.tagManager);
        }

        /// <summary>
        /// No input checks happen here; only the converted playlist name and item list reach the
        /// client.
        /// </summary>
        public Task<IPlaylistCreateResponse> CreatePlaylist(IMediaMetadata creationInformation, IEnumerable<IMediaMetadata> itemsToAdd)
        {
            var token = GetCancellationTokenFromSource();
            var cloudPlaylistCreationInformation = dataObjectFactory.CreateCloudPlaylistCreationInformation(creationInformation);
            var playableItems = dataObjectFactory.CreatePlayableItemList(itemsToAdd);

            // NotOnCanceled plus the token means a cancelled client task, or a token cancelled
            // before the continuation starts, makes the returned task cancelled rather than
            // yielding a response; a faulted client task still runs the continuation and yields
            // success false with a null datum.
            return client.AddPlaylist(cloudPlaylistCreationInformation.PlaylistName, playableItems, token).ContinueWith(responseTask =>
            {
                var success = false;
                IMediaDatum playlistDatum = null;

                if (responseTask.Status == TaskStatus.RanToCompletion)
                {
                    var playlistSummary = responseTask.Result;
                    // Success only tracks whether a summary came back, yet the datum is built and
                    // the callback invoked either way.
                    success = playlistSummary != null;
                    playlistDatum = factory.CreatePlaylistSummaryMediaDatum(parent: null, playlistSummary: playlistSummary);
                    triggerNewSnapshotCallback();
                }

                return (IPlaylistCreateResponse)new CloudPlaylistCreateResponse(playlistDatum, success);

            }, token, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        /// <summary>
        /// Only a rename is sent to the server. The token is taken before the guard, so the linked
        /// source is created even for requests that are rejected.
        /// </summary>
        public Task<IPlaylistModifyResponse> ModifyPlaylist(IMediaDatum existingContainer, IMediaMetadata modificationInformation)
        {
            var token = GetCancellationTokenFromSource();
            var playlistSummary = dataObjectFactory.CreatePlaylistSummary(existingContainer);
            var cloudPlaylistModificationInformation = dataObjectFactory.CreateCloudPlaylistModificationInformation(modificationInformation);

            // A null or empty new name, or a summary without an id, fails without a call; the
            // version is not needed for a rename.
            if (playlistSummary == null ||
                playlistSummary.Id == Guid.Empty ||
                cloudPlaylistModificationInformation == null ||
                string.IsNullOrEmpty(cloudPlaylistModificationInformation.NewPlaylistName))
            {
                return Task.FromResult<IPlaylistModifyResponse>(new CloudPlaylistModifyResponse(playlist: null, success: false));
            }

            return client.UpdatePlaylistName(playlistSummary.Id, cloudPlaylistModificationInformation.NewPlaylistName, token).ContinueWith(responseTask =>
            {
                var success = false;
                IMediaDatum playlistDatum = null;
                if (responseTask.Status == TaskStatus.RanToCompletion)
                {
                    var returnedPlaylistSummary = responseTask.Result;
                    playlistDatum = factory.CreatePlaylistSummaryMediaDatum(parent: null, playlistSummary: returnedPlaylistSummary);
                    // Here success follows the built datum rather than the summary. After it, the
                    // returned VersionId is added to the caller's container so later edits of the
                    // same container send the newer version.
                    success = playlistDatum != null;
                    (existingContainer as MediaDatum).Add(tagManager.Playlist.Version, returnedPlaylistSummary.VersionId.ToString());
                    triggerNewSnapshotCallback();
                }

                return (IPlaylistModifyResponse)new CloudPlaylistModifyResponse(playlist: playlistDatum, success: success);

            }, token, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        /// <summary>
        /// Clears by deleting every index the container's summary reports, so the count comes from
        /// the container, not the server.
        /// </summary>
        public Task<IPlaylistClearResponse> ClearPlaylist(IMediaDatum container)
        {
            var token = GetCancellationTokenFromSource();
            var playlistSummary = dataObjectFactory.CreatePlaylistSummary(container);

            var fromIndex = 0;
            // The null-conditional keeps a null summary from throwing before the guard; it yields
            // count 0 and an empty range.
            var count = playlistSummary?.TotalItems ?? 0;
            // Example: TotalItems 3 gives indexes [0, 1, 2].
            var indexs = Enumerable.Range(fromIndex, count).ToList();

            if (playlistSummary == null ||
                playlistSummary.Id == Guid.Empty ||
                playlistSummary.VersionId == Guid.Empty)
            {
                return Task.FromResult<IPlaylistClearResponse>(new CloudPlaylistClearResponse(playlist: null, success: false));
            }

            // This continuation gets no token or options, so it also runs when the client task is
            // cancelled; the status check then yields success false instead of a cancelled task.
            // Unlike rename, remove and move, no version is written back to the container.
            return client.DeletePlayableItemsFromPlaylist(playlistSummary.Id, playlistSummary.VersionId, indexs, token).ContinueWith(responseTask =>
            {
                var success = false;
                IMediaDatum playlistDatum = null;
                if (responseTask.Status == TaskStatus.RanToCompletion)
                {
                    var returnedPlaylistSummary = responseTask.Result;
                    success = returnedPlaylistSummary != null;
                    playlistDatum = factory.CreatePlaylistSummaryMediaDatum(parent: null, playlistSummary: returnedPlaylistSummary);
                    triggerNewSnapshotCallback();
                }

                return (IPlaylistClearResponse)new CloudPlaylistClearResponse(playlist: playlistDatum, success: success);
            });
        }

        /// <summary>
        /// The returned task carries the client's own boolean.
        /// </summary>
        public Task<Boolean> DeletePlaylist(IMediaDatum container)
        {
            var token = GetCancellationTokenFromSource();
            var playlistSummary = dataObjectFactory.CreatePlaylistSummary(container);

            if (playlistSummary == null ||
                playlistSummary.Id == Guid.Empty ||
                playlistSummary.VersionId == Guid.Empty)
            {
                return Task.FromResult<Boolean>(false);
            }

            return client.DeletePlaylist(playlistSummary.Id, playlistSummary.VersionId, token).ContinueWith(responseTask =>
            {
                // The callback fires before Result is read. If the client task faulted, reading
                // Result rethrows as an AggregateException and the returned task faults after the
                // callback has run. A cancelled client task leaves the continuation unrun, so the
                // returned task is cancelled.
                triggerNewSnapshotCallback();
                return responseTask.Result;

            }, token, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        /// <summary>
        /// Passes null as the position argument, leaving placement to the client; the overload
        /// below passes an explicit index instead.
        /// </summary>
        public Task<IPlaylistAddResponse> AddItemsToPlaylist(IMediaDatum container, IEnumerable<IMediaMetadata> itemsToAdd)
        {
            var token = GetCancellationTokenFromSource();
            var playlistSummary = dataObjectFactory.CreatePlaylistSummary(container);
            var playableItems = dataObjectFactory.CreatePlayableItemList(itemsToAdd);

            if (playlistSummary == null ||
                playlistSummary.Id == Guid.Empty ||
                playlistSummary.VersionId == Guid.Empty)
            {
                return Task.FromResult<IPlaylistAddResponse>(new CloudPlaylistAddResponse(playlist: null, success: false));
            }

            // Like clear, the continuation has no token, so cancellation surfaces as success
            // false. The container's version is not updated here, so a following edit on the same
            // container sends the version it had before this add.
            return client.AddPlayableItemsToPlaylist(playlistSummary.Id, playlistSummary.VersionId, playableItems, null, token).ContinueWith(responseTask =>
            {
                var success = false;
                IMediaDatum playlistDatum = null;
                if (responseTask.Status == TaskStatus.RanToCompletion)
                {
                    var returnedPlaylistSummary = responseTask.Result;
                    success = returnedPlaylistSummary != null;
                    playlistDatum = factory.CreatePlaylistSummaryMediaDatum(parent: null, playlistSummary: returnedPlaylistSummary);
                    triggerNewSnapshotCallback();
                }

                return (IPlaylistAddResponse)new CloudPlaylistAddResponse(playlist: playlistDatum, success: success);
            });
        }

        /// <summary>
        /// Same flow as the overload above, except afterIndex is forwarded to the client unchanged
        /// and unchecked.
        /// </summary>
        public Task<IPlaylistAddResponse> AddItemsToPlaylist(IMediaDatum container, IEnumerable<IMediaMetadata> itemsToAdd, int afterIndex)
        {
            var token = GetCancellationTokenFromSource();
            var playlistSummary = dataObjectFactory.CreatePlaylistSummary(container);
            var playableItems = dataObjectFactory.CreatePlayableItemList(itemsToAdd);

            if (playlistSummary == null ||
                playlistSummary.Id == Guid.Empty ||
                playlistSummary.VersionId == Guid.Empty)
            {
                return Task.FromResult<IPlaylistAddResponse>(new CloudPlaylistAddResponse(playlist: null, success: false));
            }

            return client.AddPlayableItemsToPlaylist(playlistSummary.Id, playlistSummary.VersionId, playableItems, afterIndex, token).ContinueWith(responseTask =>
            {
                var success = false;
                IMediaDatum playlistDatum = null;
                if (responseTask.Status == TaskStatus.RanToCompletion)
                {
                    var returnedPlaylistSummary = responseTask.Result;
                    success = returnedPlaylistSummary != null;
                    playlistDatum = factory.CreatePlaylistSummaryMediaDatum(parent: null, playlistSummary: returnedPlaylistSummary);
                    triggerNewSnapshotCallback();
                }

                return (IPlaylistAddResponse)new CloudPlaylistAddResponse(playlist: playlistDatum, success: success);
            });
        }

        /// <summary>
        /// Maps the metadata to grouped playable items, then to their indexes, and delegates; the
        /// token is taken by the index overload.
        /// </summary>
        public Task<IPlaylistRemoveResponse> RemoveItemsFromPlaylist(IMediaDatum container, IEnumerable<IMediaMetadata> itemsToDelete)
        {
            var groupedPlayableItems = dataObjectFactory.CreateGroupedPlayableItemList(itemsToDelete);
            var indexes = dataObjectFactory.CreateIndexList(groupedPlayableItems);

            return RemoveItemsFromPlaylist(container, indexes);
        }

        /// <summary>
        /// Indexes are passed to the client as given, with no range or duplicate check here.
        /// </summary>
        public Task<IPlaylistRemoveResponse> RemoveItemsFromPlaylist(IMediaDatum container, IEnumerable<int> indexesToDelete)
        {
            var token = GetCancellationTokenFromSource();
            var playlistSummary = dataObjectFactory.CreatePlaylistSummary(container);

            if (playlistSummary == null ||
                playlistSummary.Id == Guid.Empty ||
                playlistSummary.VersionId == Guid.Empty)
            {
                return Task.FromResult<IPlaylistRemoveResponse>(new CloudPlaylistRemoveResponse(playlist: null, success: false));
            }

            return client.DeletePlayableItemsFromPlaylist(playlistSummary.Id, playlistSummary.VersionId, indexesToDelete, token).ContinueWith(responseTask =>
            {
                var success = false;
                IMediaDatum playlistDatum = null;
                if (responseTask.Status == TaskStatus.RanToCompletion)
                {
                    var returnedPlaylistSummary = responseTask.Result;
                    success = returnedPlaylistSummary != null;
                    // Once the datum is built, the returned VersionId is added to the container,
                    // and its track count and total duration are replaced, all before the callback
                    // runs.
                    playlistDatum = factory.CreatePlaylistSummaryMediaDatum(parent: null, playlistSummary: returnedPlaylistSummary);
                    (container as MediaDatum).Add(tagManager.Playlist.Version, returnedPlaylistSummary.VersionId.ToString());
                    // The playlist's page shows the count and duration of its container.
                    (container as MediaDatum).Replace(tagManager.Playlist.Tracks, returnedPlaylistSummary.TotalItems.ToString());
                    (container as MediaDatum).Replace(tagManager.Playlist.Duration, returnedPlaylistSummary.TotalDuration.ToString());
                    triggerNewSnapshotCallback();
                }

                return (IPlaylistRemoveResponse)new CloudPlaylistRemoveResponse(playlist: playlistDatum, success: success);
            });
        }

        /// <summary>
        /// Indexes are derived from the metadata just as removal derives them, and all conversions
        /// run before the guard, even for a container that is then rejected.
        /// </summary>
        public Task<IPlaylistMoveResponse> MoveItemsInPlaylist(IMediaDatum container, IEnumerable<IMediaMetadata> itemsToMove, int afterIndex)
        {
            var token = GetCancellationTokenFromSource();
            var playlistSummary = dataObjectFactory.CreatePlaylistSummary(container);
            var groupedPlayableItems = dataObjectFactory.CreateGroupedPlayableItemList(itemsToMove);
            var indexes = dataObjectFactory.CreateIndexList(groupedPlayableItems);

            if (playlistSummary == null ||
                playlistSummary.Id == Guid.Empty ||
                playlistSummary.VersionId == Guid.Empty)
            {
                return Task.FromResult<IPlaylistMoveResponse>(new CloudPlaylistMoveResponse(playlist: null, success: false));
            }

            // afterIndex and the derived indexes go to the client unchanged; the continuation has
            // no token, so a cancelled call ends as success false.
            return client.MovePlayableItemsInPlaylist(playlistSummary.Id, playlistSummary.VersionId, indexes, afterIndex, token).ContinueWith(responseTask =>
            {
                var success = false;
                IMediaDatum playlistDatum = null;
                if (responseTask.Status == TaskStatus.RanToCompletion)
                {
                    var returnedPlaylistSummary = responseTask.Result;
                    success = returnedPlaylistSummary != null;
                    // Only the returned version is written back to the container here; track count
                    // and duration are left as they were, since a move does not change them.
                    playlistDatum = factory.CreatePlaylistSummaryMediaDatum(parent: null, playlistSummary: returnedPlaylistSummary);
                    (container as MediaDatum).Add(tagManager.Playlist.Version, returnedPlaylistSummary.VersionId.ToString());
                    triggerNewSnapshotCallback();
                }

                return (IPlaylistMoveResponse)new CloudPlaylistMoveResponse(playlist: playlistDatum, success: success);
            });
        }

        /// <summary>
        /// Standard dispose pattern: the managed work is done in the overload below.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the explicit dispose path touches the source, since it is a managed object.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if(cancellationTokenSource != null)
                {
                    // Cancel comes before Dispose so client calls that still hold the linked token
                    // see cancellation.
                    cancellationTokenSource.Cancel();
                    cancellationTokenSource.Dispose();
                }
            }
        }

        /// <summary>
        /// Creates the linked source on first use; cancelling either the caller's token or this
        /// source through Dispose cancels the token returned here and every token handed out
        /// before.
        /// </summary>
        private CancellationToken GetCancellationTokenFromSource()
        {
            if(cancellationTokenSource == null)
            {
                //link token source to component supplied token source
                cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            }

            return cancellationTokenSource.Token;
        }
    }
}
