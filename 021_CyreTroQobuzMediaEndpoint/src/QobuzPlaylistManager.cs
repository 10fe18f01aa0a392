/*
 * Turns playlist actions into calls on a Qobuz playlist client. It reads ids, titles and
 * descriptions from metadata through tag manager keys, and wraps each client result in one shared
 * response type. Mutating calls take the token of a single CancellationTokenSource owned by the
 * instance. Create, delete, modify, move and remove push null through a subject once the client
 * finishes, so subscribers can refresh. GetAvailablePlaylists builds datums that hold the playlist
 * id as both Id and Browse.Id, which the other methods later read back. Inserting at an index,
 * clearing, and creating without an item list throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using CyreTro.Os.App.Support.Types;
using CyreTro.Qobuz.Client;

namespace CyreTro.Qobuz.MediaEndpoint
{
    public class QobuzPlaylistManager : IMediaEndpointPlaylists, IDisposable
    {
        /// <summary>
        /// Message carried by every NotSupportedException thrown by this class.
        /// </summary>
        private const string kNotSupportedByQobuz = "Not support by Qobuz";

        readonly string serviceId;
        readonly ITagManager tagManager;
        readonly IQobuzPlaylistClient client;
        /// <summary>
        /// Backs WhenPlaylistsChanged. Create, delete, modify, move and remove call OnNext on it,
        /// always with null, after their client call returns. Adding tracks does not.
        /// </summary>
        readonly Subject<object> observableWhenPlaylistChanged;
        /// <summary>
        /// Its token is handed to every mutating client call and to their continuations.
        /// GetAvailablePlaylists uses the caller's token instead.
        /// </summary>
        readonly CancellationTokenSource cancellationTokenSource;

        public QobuzPlaylistManager(string serviceId, IQobuzPlaylistClient client, ITagManager tagManager)
        {
            this.client = client;
            this.tagManager = tagManager;
            ServiceId = serviceId;
            observableWhenPlaylistChanged = new Subject<object>();
            cancellationTokenSource = new CancellationTokenSource();
        }

        public string ServiceId { get; }
        /// <summary>
        /// Emitted values are always null, so subscribers should treat each one only as a signal to
        /// reload.
        /// </summary>
        public IObservable<object> WhenPlaylistsChanged => observableWhenPlaylistChanged;

        public Task<IPlaylistAddResponse> AddItemsToPlaylist(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToAdd)
        {
            // Uses the datum's Id rather than its Browse.Id tag. Datums built by
            // GenerateAvailablePlaylistList hold the same value in both. uint.Parse throws at this
            // point, before any task exists, if Id is not a non-negative whole number.
            var playlistId = uint.Parse(playlist.Id);
            // Items without a non-empty Browse.Id are skipped. For example, three items where one
            // lacks the tag send two track ids.
            var trackIds = itemsToAdd.Select(item => item[tagManager.Browse.Id]?.Value).Where(item => !string.IsNullOrEmpty(item)).ToList();
            var token = cancellationTokenSource.Token;

            // A cancelled add leaves the returned task cancelled, and a failed one passes its error
            // on; adding never signals a playlist change.
            return client.AddTracksToPlaylist(playlistId, trackIds, token).ContinueWith(t => (IPlaylistAddResponse)new PlaylistGenericResponse(t.GetAwaiter().GetResult()), token, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default); ;
        }

        /// <summary>
        /// Adding at a position is not offered. The call throws at once instead of returning a
        /// faulted task.
        /// </summary>
        public Task<IPlaylistAddResponse> AddItemsToPlaylist(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToAdd, int afterIndex)
        {
            throw new NotSupportedException(kNotSupportedByQobuz);            
        }

        public Task<IPlaylistClearResponse> ClearPlaylist(IMediaDatum playlist)
        {
            throw new NotSupportedException(kNotSupportedByQobuz);
        }

        /// <summary>
        /// Only the overload that takes an item list is supported.
        /// </summary>
        public Task<IPlaylistCreateResponse> CreatePlaylist(IMediaMetadata creationInformation)
        {
            throw new NotSupportedException(kNotSupportedByQobuz);
        }

        public Task<IPlaylistCreateResponse> CreatePlaylist(IMediaMetadata creationInformation, IReadOnlyList<IMediaMetadata> itemsToAdd)
        {
            // A missing or empty title returns a faulted task without calling the client.
            var playlistName = creationInformation[tagManager.Playlist.Title]?.Value;
            if (string.IsNullOrEmpty(playlistName))
            {
                return Task.FromException<IPlaylistCreateResponse>(new Exception("No playlist name provided"));
            }
            // A missing description becomes an empty string here. ModifyPlaylistMetadata instead
            // passes a missing value through as null.
            var description = creationInformation[tagManager.Audio.Description]?.Value ?? string.Empty;
            var tracks = itemsToAdd.Select(track => track[tagManager.Browse.Id]?.Value).Where(item => !string.IsNullOrEmpty(item)).ToArray();
            var token = cancellationTokenSource.Token;

            // Success means only that the client returned a non-null result; a completed create
            // raises the playlist change signal, so the lists shown take in the new playlist.
            return client.CreatePlaylist(playlistName, token, description, tracks).ContinueWith(t => { var result = t.GetAwaiter().GetResult(); observableWhenPlaylistChanged.OnNext(null); return (IPlaylistCreateResponse)new PlaylistGenericResponse(result != null); }, token, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default); ;
        }

        public Task<bool> DeletePlaylist(IMediaDatum playlist)
        {
            // The Browse.Id tag must parse as a uint. For example, "abc" or "-1" gives a faulted
            // task and the client is never called.
            if (!uint.TryParse(playlist[tagManager.Browse.Id]?.Value, out var id))
            {
                return Task.FromException<bool>(new Exception("Playlist ID not specificed"));
            }
            var token = cancellationTokenSource.Token;

            // Subscribers are notified with null after the delete completes, whether the client
            // reported success or not. A failed delete passes its error on.
            return client.DeletePlaylist(id, token).ContinueWith(t => { var result = t.GetAwaiter().GetResult(); observableWhenPlaylistChanged.OnNext(null); return result; }, token, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default); ;
        }

        public Task<IReadOnlyList<IMediaDatum>> GetAvailablePlaylists(IMediaMetadata itemToAdd, CancellationToken cancellationToken)
        {
            // Runs in three stages. The client lists the user's playlists. ReadChunked(100, …)
            // then returns a further task, which Unwrap flattens. Finally, the gathered playlists
            // are mapped to datums. Cancelling the caller's token at any stage leaves the result
            // cancelled. A fault in any stage passes through GetResult to the returned task.
            return client.GetUserPlaylists(cancellationToken).ContinueWith(t => t.GetAwaiter().GetResult().ReadChunked(100, cancellationToken), cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default).Unwrap().ContinueWith(t => GenerateAvailablePlaylistList(t.GetAwaiter().GetResult()), cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        public Task<IPlaylistModifyResponse> ModifyPlaylistMetadata(IMediaDatum playlist, IMediaMetadata modificationInformation)
        {
            if (!uint.TryParse(playlist[tagManager.Browse.Id]?.Value, out var playlistId))
            {
                return Task.FromException<IPlaylistModifyResponse>(new Exception("Playlist ID not specificed"));
            }

            // Either value may be missing. The one that is absent reaches the client as null, and
            // only both being absent is refused.
            var name = modificationInformation[tagManager.Playlist.Title]?.Value;
            var description = modificationInformation[tagManager.Audio.Description]?.Value;
            if (string.IsNullOrEmpty(name) && string.IsNullOrEmpty(description))
            {
                return Task.FromException<IPlaylistModifyResponse>(new Exception("No new details provided"));
            }

            var token = cancellationTokenSource.Token;

            return client.UpdatePlaylistMetadata(playlistId, token, name, description).ContinueWith(t => { var result = t.GetAwaiter().GetResult(); observableWhenPlaylistChanged.OnNext(null); return (IPlaylistModifyResponse)new PlaylistGenericResponse(result); }, token, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default); ;
        }

        public Task<IPlaylistMoveResponse> MovePlaylistItems(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToMove, int afterIndex)
        {
            if (!uint.TryParse(playlist[tagManager.Browse.Id]?.Value, out var playlistId))
            {
                return Task.FromException<IPlaylistMoveResponse>(new Exception("Playlist ID not specificed"));
            }

            // Move and remove identify tracks by the Playlist.Track tag, whereas add uses
            // Browse.Id. Entries without that tag are dropped.
            var trackIds = itemsToMove.Select(item => item[tagManager.Playlist.Track]?.Value).Where(item => !string.IsNullOrEmpty(item)).ToList();
            var token = cancellationTokenSource.Token;

            // The change signal fires after the client returns, whatever bool it reports, and that
            // bool becomes the response's Success.
            return client.MoveTracksWithinPlaylist(playlistId, trackIds, (uint)(afterIndex), token).ContinueWith(t => { var result = t.GetAwaiter().GetResult(); observableWhenPlaylistChanged.OnNext(null); return (IPlaylistMoveResponse)new PlaylistGenericResponse(result); }, token, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default); ;
        }

        public Task<IPlaylistRemoveResponse> RemoveItemsFromPlaylist(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToRemove)
        {
            if (!uint.TryParse(playlist[tagManager.Browse.Id]?.Value, out var playlistId))
            {
                return Task.FromException<IPlaylistRemoveResponse>(new Exception("Playlist ID not specificed"));
            }

            var trackIds = itemsToRemove.Select(item => item[tagManager.Playlist.Track]?.Value).Where(item => !string.IsNullOrEmpty(item)).ToList();
            var token = cancellationTokenSource.Token;

            // On success the datum's Tracks count is lowered by the number of ids sent. For
            // example, "10" with three ids becomes "7". This happens only when the datum is a
            // MediaDatum and its count parses as an int. t.Result on the later line does not
            // block, because GetResult has already returned.
            return client.RemoveTracksFromPlaylist(playlistId, trackIds, token).ContinueWith(t =>
            {
                // The playlist's page shows the count of the playlist's datum, which loses the tracks removed.
                if (t.GetAwaiter().GetResult() && int.TryParse(playlist[tagManager.Audio.Tracks]?.Value, out var count))
                {
                    (playlist as MediaDatum)?.Replace(tagManager.Audio.Tracks, (count - trackIds.Count).ToString());
                }
                observableWhenPlaylistChanged.OnNext(null);
                return (IPlaylistRemoveResponse)new PlaylistGenericResponse(t.Result);
            }, token, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default); ;
        }

        /// <summary>
        /// Count() walks the sequence once to size the list, and the loop walks it again. Each
        /// playlist becomes a datum of type Playlist.Playlist, with its name as Container.Title and
        /// its id both as the datum Id and under Browse.Id.
        /// </summary>
        private IReadOnlyList<IMediaDatum> GenerateAvailablePlaylistList(IEnumerable<IPlaylist> playlists)
        {
            var availablePlaylists = new List<IMediaDatum>(playlists.Count());
            foreach (var playlist in playlists)
            {
                var mediaDatum = new MediaDatum(playlist.Id.ToString(), new[] { tagManager.Playlist.Playlist });
                mediaDatum.Add(tagManager.Container.Title, playlist.Name, false);
                mediaDatum.Add(tagManager.Browse.Id, playlist.Id, false);
                availablePlaylists.Add(mediaDatum);
            }
            return availablePlaylists;
        }

        /// <summary>
        /// Disposes the token source and the subject. Calls made after this point cannot obtain a
        /// token, and subscribers receive no further signals.
        /// </summary>
        public void Dispose()
        {
            cancellationTokenSource.Dispose();
            observableWhenPlaylistChanged.Dispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// One type stands in for every response interface the manager returns. It carries only
        /// Success, and reading Response throws.
        /// </summary>
        private class PlaylistGenericResponse : IPlaylistCreateResponse, IPlaylistResponse, IPlaylistRemoveResponse, IPlaylistAddResponse, IPlaylistMoveResponse, IPlaylistModifyResponse
        {
            public PlaylistGenericResponse(bool wasSuccess)
            {
                Success = wasSuccess;
            }

            public bool Success { get; }
            public IMediaDatum Response => throw new NotSupportedException();
        }
    }
}
