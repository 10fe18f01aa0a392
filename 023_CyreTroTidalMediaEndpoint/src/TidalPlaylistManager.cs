/*
 * Carries out TIDAL playlist edits by turning media datums into playlist uuids and track indexes,
 * then calling the client. Add, modify, move and remove first fetch the playlist and chain the
 * write onto that fetch to get its ETag, while create uses the ETag of the playlist it has just
 * made. Each client bool is wrapped in one shared response type. Writes share a token from one
 * cancellation source, but listing uses the caller's token. Create, modify, move, remove and
 * delete push a payload-free signal through WhenPlaylistsChange once they complete without error,
 * and Dispose ends both that signal and the token source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

using CyreTro.MediaEndpoint.Support;

using CyreTro.Os.App;

namespace CyreTro.Tidal.MediaEndpoint
{
    public class TidalPlaylistManager : IMediaEndpointPlaylists, IDisposable
    {
        private readonly ITidalClient client;
        private readonly ITagManager tagManager;
        /// <summary>
        /// Emits null as a bare "something changed" signal, so subscribers learn nothing about
        /// which playlist changed or how.
        /// </summary>
        private readonly Subject<Object> observablePlaylistsChanged;
        /// <summary>
        /// Supplies the token for every write in this class; nothing in the class cancels it, and
        /// Dispose disposes it.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource;

        public TidalPlaylistManager(string serviceId, ITidalClient client, ITagManager tagManager)
        {
            ServiceId = serviceId;
            this.client = client;
            this.tagManager = tagManager;

            observablePlaylistsChanged = new Subject<object>();
            cancellationTokenSource = new CancellationTokenSource();
        }

        public IObservable<Object> WhenPlaylistsChange { get { return observablePlaylistsChanged; } }

        public string ServiceId { get; }

        public Task<IPlaylistAddResponse> AddItemsToPlaylist(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToAdd)
        {
            // Passes -1 as afterIndex, the same value CreatePlaylist uses when it adds tracks to a
            // new playlist.
            return AddItemsToPlaylist(playlist, itemsToAdd, -1);
        }

        public Task<IPlaylistAddResponse> AddItemsToPlaylist(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToAdd, int afterIndex)
        {
            // Both the playlist uuid and each track id are read from the Browse.Id tag, which
            // GenerateAvailablePlaylistList fills with the uuid for the datums it returns.
            var playlistUuid = playlist[tagManager.Browse.Id]?.Value;
            if (string.IsNullOrEmpty(playlistUuid))
            {
                return Task.FromException<IPlaylistAddResponse>(new Exception("Item doesn't have a playlist id in the correct place"));
            }

            var cancellationToken = cancellationTokenSource.Token;
            // An item with no id adds a null entry, and the list goes to the client unfiltered.
            var trackIds = itemsToAdd.Select(itm => itm[tagManager.Browse.Id]?.Value).ToList();

            // The ETag must come from a fresh GetPlaylist, so the add is chained after it rather
            // than issued directly. A canceled fetch leaves the returned task canceled, and a
            // failed fetch or add passes its error on. Unlike the other writes, this path does
            // not raise WhenPlaylistsChange.
            return client.GetPlaylist(playlistUuid, cancellationToken)
                .ContinueWith(t => client.AddPlaylistTracks(playlistUuid, t.GetAwaiter().GetResult().ETag, trackIds, afterIndex, cancellationToken),
                    cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default).Unwrap()
                .ContinueWith<IPlaylistAddResponse>(t => new PlaylistGenericResponse(t.GetAwaiter().GetResult()),
                    cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        public Task<IPlaylistClearResponse> ClearPlaylist(IMediaDatum playlist)
        {
            // Throws at the call rather than returning a faulted task, unlike the validation
            // failures in the other methods; the one-argument CreatePlaylist below does the same.
            throw new NotSupportedException("Not supported by TIDAL");
        }

        public Task<IPlaylistCreateResponse> CreatePlaylist(IMediaMetadata creationInformation)
        {
            throw new NotSupportedException("Not supported by TIDAL");
        }

        public Task<IPlaylistCreateResponse> CreatePlaylist(IMediaMetadata creationInformation, IReadOnlyList<IMediaMetadata> itemsToAdd)
        {
            // Title is required, but a missing description stays null and is passed to the client
            // as is.
            var title = creationInformation[tagManager.Playlist.Title]?.Value;
            var description = creationInformation[tagManager.Audio.Description]?.Value;

            if(string.IsNullOrEmpty(title))
            {
                return Task.FromException<IPlaylistCreateResponse>(new Exception("No playlist name given."));
            }

            var cancellationToken = cancellationTokenSource.Token;
            var trackIds = itemsToAdd.Select(itm => itm[tagManager.Browse.Id]?.Value).ToList();

            // No fetch is needed here, because the new playlist's uuid and ETag come from the
            // creation result and feed straight into AddPlaylistTracks. GetAwaiter().GetResult()
            // rethrows the original exception rather than an AggregateException, so a failed
            // create faults the returned task before any tracks are sent.
            return client.CreateUserPlaylist(title, description, cancellationToken)
                .ContinueWith(t => client.AddPlaylistTracks(t.GetAwaiter().GetResult().Uuid, t.Result.ETag, trackIds, -1, cancellationToken),
                    cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default).Unwrap()
                .ContinueWith<IPlaylistCreateResponse>(t => { var result = t.GetAwaiter().GetResult(); observablePlaylistsChanged.OnNext(null); return new PlaylistGenericResponse(result); },
                    cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        public Task<bool> DeletePlaylist(IMediaDatum playlist)
        {
            var playlistUuid = playlist[tagManager.Browse.Id]?.Value;
            if (string.IsNullOrEmpty(playlistUuid))
            {
                return Task.FromException<bool>(new Exception("No playlist id found"));
            }

            var token = cancellationTokenSource.Token;
            // The change signal fires only after a successful delete. The bool result is passed
            // through unchanged, and a failed delete passes its error on.
            return client.DeleteUserPlaylist(playlistUuid, token)
                .ContinueWith(t => {
                    var result = t.GetAwaiter().GetResult();
                    observablePlaylistsChanged.OnNext(null);
                    return result;
                }, token, 
                    TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        public Task<IReadOnlyList<IMediaDatum>> GetAvailablePlaylists(IMediaMetadata itemToAdd, CancellationToken cancellationToken)
        {
            // Unlike the writes, this uses the caller's token, so cancelling it stops only this
            // listing and leaves the shared source alone. The playlists are read with a chunk size
            // of 100 and then mapped into datums.
            return client.GetUserPlaylists(cancellationToken)
                .ContinueWith(t => t.GetAwaiter().GetResult().ReadChunked(100, cancellationToken), cancellationToken, 
                    TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default).Unwrap()
                .ContinueWith(t => GenerateAvailablePlaylistList(t.GetAwaiter().GetResult()), cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        public Task<IPlaylistModifyResponse> ModifyPlaylistMetadata(IMediaDatum playlist, IMediaMetadata modificationInformation)
        {
            var playlistUuid = playlist[tagManager.Browse.Id]?.Value;
            if (string.IsNullOrEmpty(playlistUuid))
            {
                return Task.FromException<IPlaylistModifyResponse>(new Exception("No playlist id provided"));
            }

            // Either value alone is enough: if only the title is given, the description reaches
            // UpdateUserPlaylist as null, and the same holds the other way round.
            var playlistTitle = modificationInformation[tagManager.Playlist.Title]?.Value;
            var playlistDescription = modificationInformation[tagManager.Audio.Description]?.Value;

            if(string.IsNullOrEmpty(playlistTitle) && string.IsNullOrEmpty(playlistDescription))
            {
                return Task.FromException<IPlaylistModifyResponse>(new Exception("Need to provide at least one changed value"));
            }

            var cancellationToken = cancellationTokenSource.Token;

            // The update targets the uuid returned by the fetch, paired with that fetch's ETag.
            return client.GetPlaylist(playlistUuid, cancellationToken)
                .ContinueWith(t => client.UpdateUserPlaylist(t.GetAwaiter().GetResult().Uuid, t.Result.ETag, playlistTitle, playlistDescription, cancellationToken),
                    cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default).Unwrap()
                .ContinueWith<IPlaylistModifyResponse>(t => { var result = t.GetAwaiter().GetResult(); observablePlaylistsChanged.OnNext(null); return new PlaylistGenericResponse(result); },
                    cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        public Task<IPlaylistMoveResponse> MovePlaylistItems(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToMove, int afterIndex)
        {
            var playlistUuid = playlist[tagManager.Browse.Id]?.Value;
            if (string.IsNullOrEmpty(playlistUuid))
            {
                return Task.FromException<IPlaylistMoveResponse>(new Exception("No playlist uuid present"));
            }

            // Only exactly one item passes this check, so an empty list is rejected here too.
            if(itemsToMove.Count != 1)
            {
                return Task.FromException<IPlaylistMoveResponse>(new Exception("Only single item moves are supported"));
            }

            // The Track tag is read without a null check, so a missing tag or a non-numeric value
            // throws at the call instead of faulting the returned task.
            var trackIndex = uint.Parse(itemsToMove.First()[tagManager.Audio.Track].Value);
            // Turns the caller's after-index into the destination index sent to the client, which
            // is the slot just past the anchor when the track sits beyond it. Example: trackIndex
            // 5 with afterIndex 2 gives 3, and trackIndex 1 with afterIndex 4 stays 4. An
            // afterIndex of -1 always becomes 0 because trackIndex is unsigned, so the uint cast
            // below does not wrap for that value.
            if (trackIndex > afterIndex)
            {
                afterIndex++;
            }

            var cancellationToken = cancellationTokenSource.Token;

            return client.GetPlaylist(playlistUuid, cancellationToken)
                .ContinueWith(t => client.MovePlaylistItems(t.GetAwaiter().GetResult().Uuid, t.Result.ETag, trackIndex, (uint)afterIndex, cancellationToken),
                    cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default).Unwrap()
                .ContinueWith<IPlaylistMoveResponse>(t => { var result = t.GetAwaiter().GetResult(); observablePlaylistsChanged.OnNext(null); return new PlaylistGenericResponse(result); },
                    cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        public Task<IPlaylistRemoveResponse> RemoveItemsFromPlaylist(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToRemove)
        {
            var playlistUuid = playlist[tagManager.Browse.Id]?.Value;

            if(string.IsNullOrEmpty(playlistUuid))
            {
                return Task.FromException<IPlaylistRemoveResponse>(new Exception("No playlist id found"));
            }

            var cancellationToken = cancellationTokenSource.Token;
            var indexesToRemove = new List<int>(itemsToRemove.Count);

            for (int i = 0; i < itemsToRemove.Count; i++)
            {
                // Items with no Track tag or a non-numeric one are skipped silently rather than
                // failing the call.
                var indexString = itemsToRemove[i][tagManager.Audio.Track]?.Value;
                if(!string.IsNullOrEmpty(indexString) && int.TryParse(indexString, out var result))
                {
                    indexesToRemove.Add(result);
                }
            }

            if(indexesToRemove.Count == 0)
            {
                return Task.FromException<IPlaylistRemoveResponse>(new Exception("No valid items to remove"));
            }

            // The count check runs on parsed indexes, not on items. So two items of which only one
            // parses still take this path and remove one track at that index, using the freshly
            // fetched ETag.
            if(indexesToRemove.Count == 1)
            {
                return client.GetPlaylist(playlistUuid, cancellationToken)
                    .ContinueWith(t => client.RemovePlaylistTracks(t.GetAwaiter().GetResult().Uuid, t.Result.ETag, (uint)indexesToRemove[0], 1, cancellationToken),
                        cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default).Unwrap()
                    .ContinueWith<IPlaylistRemoveResponse>(t => {
                        // The playlist's page shows the count of the playlist's datum, which loses the track removed.
                        if (t.GetAwaiter().GetResult() && int.TryParse(playlist[tagManager.Audio.Tracks]?.Value, out var count))
                        {
                            (playlist as MediaDatum)?.Replace(tagManager.Audio.Tracks, (count - 1).ToString());
                        }
                        // Unlike the count update above, the signal fires whether the client
                        // reported true or false.
                        observablePlaylistsChanged.OnNext(null);
                        return new PlaylistGenericResponse(t.Result); 
                    }, cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
            }
            else
            {
                return Task.FromException<IPlaylistRemoveResponse>(new NotSupportedException("We only support removing a single track at a time"));
            }
        }

        private IReadOnlyList<IMediaDatum> GenerateAvailablePlaylistList(IEnumerable<IPlaylist> playlists)
        {
            // Count() walks the sequence once to size the list, and the foreach walks it again.
            var result = new List<IMediaDatum>(playlists.Count());

            foreach (var playlist in playlists)
            {
                // Each datum is keyed by the numeric Id as a string but carries the Uuid under
                // Browse.Id, which is the value the write methods read back as the playlist id. A
                // datum built here can therefore be passed straight to DeletePlaylist or
                // AddItemsToPlaylist.
                var metadata = new MediaDatum(playlist.Id.ToString(), tagManager.Playlist.Playlist);
                metadata.Add(tagManager.Container.Title, playlist.Title, false);
                metadata.Add(tagManager.Browse.Id, playlist.Uuid, false);

                result.Add(metadata);
            }

            return result;
        }

        public void Dispose()
        {
            // After Dispose, any write method fails at the call when it reads
            // cancellationTokenSource.Token, which throws ObjectDisposedException once the source
            // is disposed.
            observablePlaylistsChanged.Dispose();
            cancellationTokenSource.Dispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// One response type serves every write, so each chain can end with the same constructor;
        /// it holds only the client's bool.
        /// </summary>
        private class PlaylistGenericResponse : IPlaylistCreateResponse, IPlaylistResponse, IPlaylistRemoveResponse, IPlaylistAddResponse, IPlaylistMoveResponse, IPlaylistModifyResponse
        {
            public PlaylistGenericResponse(bool wasSuccess)
            {
                Success = wasSuccess;
            }

            public bool Success { get; }

            /// <summary>
            /// Reading Response always throws, so callers can rely only on Success.
            /// </summary>
            public IMediaDatum Response => throw new NotSupportedException();
        }
    }
}
