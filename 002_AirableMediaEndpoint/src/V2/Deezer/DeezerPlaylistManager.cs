/*
 * Implements playlist management for a Deezer service reached through an Airable client, turning
 * each operation into a URL request. GetAvailablePlaylists must run first: it fetches the
 * playlist-selection form for one item, keeps the form's submit URL and parameter names in fields,
 * and returns the existing playlists as media data. AddItemsToPlaylist and CreatePlaylist build
 * their URLs from those stored fields, while DeletePlaylist and RemoveItemsFromPlaylist take URLs
 * from tags on the playlist or items. Each successful change emits on WhenPlaylistsChanged, and
 * one cancellation source, cancelled in Dispose, is passed to every request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Airable.V2.Deezer.Objects;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace Airable.MediaEndpoint.V2.Deezer
{
    public class DeezerPlaylistManager : IAirablePlaylistManager
    {
        /// <summary>
        /// Message for every overload and response property that throws NotSupportedException.
        /// </summary>
        const string kNotSupportedByAirable = "Not supported by Airable";
        readonly IAirableClient client;
        readonly ITagManager tagManager;
        /// <summary>
        /// Emits a null payload after each successful change, so subscribers learn only that
        /// playlists changed, not how.
        /// </summary>
        readonly Subject<object> observablePlaylistsChanged;
        /// <summary>
        /// Lives as long as the manager; it is cancelled in Dispose, which stops requests still in
        /// flight.
        /// </summary>
        readonly CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Reset at the start of every GetAvailablePlaylists call and linked into that call's
        /// token.
        /// </summary>
        readonly ResetableCancellationTokenSource listRequestTokenSource;

        /// <summary>
        /// Set by GetAvailablePlaylists and read by add and create; they always describe the item
        /// from the most recent listing.
        /// </summary>
        string currentItemAddToUrl;
        string newPlaylistParamName;
        string existingPlaylistParamName;
        
        public DeezerPlaylistManager(IAirableClient client, ITagManager tagManager)
        {
            this.client = client;
            this.tagManager = tagManager;
            observablePlaylistsChanged = new Subject<object>();
            cancellationTokenSource = new CancellationTokenSource();
            listRequestTokenSource = new ResetableCancellationTokenSource();
        }

        public IObservable<object> WhenPlaylistsChanged => observablePlaylistsChanged;
        public string ServiceId => client.ServiceId;

        /// <summary>
        /// The request carries no item data of its own; it relies on the form URL fetched for the
        /// item in GetAvailablePlaylists.
        /// </summary>
        public async Task<IPlaylistAddResponse> AddItemsToPlaylist(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToAdd)
        {
            Do.Assert(playlist != null, "Can't add to empty playlist");
            Do.Assert(itemsToAdd != null && itemsToAdd.Count > 0, "Can't add nothing to a playlist.");
            Do.Assert(!string.IsNullOrEmpty(currentItemAddToUrl), "No endpoint to talk to.");
            Do.Assert(!string.IsNullOrEmpty(existingPlaylistParamName), "No URL param required to add items to an existing playlist");

            // For example, a stored URL "{form}", parameter "pid" and playlist Id "42" give
            // "{form}?pid=42"; the Id is not escaped, unlike the title in CreatePlaylist.
            string url = $"{currentItemAddToUrl}?{existingPlaylistParamName}={playlist.Id}";
            // A null response or one of another type counts as failure, the same as WasSuccess
            // being false.
            var response = await client.MakePlaylistRequest(url, cancellationTokenSource.Token) as PlaylistActionResponse;

            bool success = response != null && response.WasSuccess;
            if (success)
            {
                NotifyPlaylistsChanged();
            }

            return new AddResponse(success);
        }
        
        public async Task<IPlaylistCreateResponse> CreatePlaylist(IMediaMetadata creationInformation, IReadOnlyList<IMediaMetadata> itemsToAdd)
        {
            Do.Assert(creationInformation != null, "Can't create playlist without info");
            Do.Assert(itemsToAdd != null && itemsToAdd.Count > 0, "Can't add nothing to a new playlist with Airable.");
            Do.Assert(!string.IsNullOrEmpty(currentItemAddToUrl), "No endpoint to talk to.");
            Do.Assert(!string.IsNullOrEmpty(newPlaylistParamName), "Unknown parameter for specifying new playlist name.");

            // A missing title tag becomes an empty string, which then trips the next assertion.
            string playlistTitle = creationInformation[tagManager.Playlist.Title]?.Value ?? string.Empty;
            Do.Assert(!string.IsNullOrEmpty(playlistTitle), "New playlists need a name.");

            // The title is escaped so it can sit in a query string, e.g. "Road Trip" becomes
            // "Road%20Trip".
            string url = $"{currentItemAddToUrl}?{newPlaylistParamName}={Uri.EscapeDataString(playlistTitle)}";
            var response = await client.MakePlaylistRequest(url, cancellationTokenSource.Token) as PlaylistActionResponse;

            bool success = response != null && response.WasSuccess;
            if (success)
            {
                NotifyPlaylistsChanged();
            }

            return new CreateResponse(success);
        }

        public async Task<bool> DeletePlaylist(IMediaDatum playlist)
        {
            Do.Assert(playlist != null, "Can't delete a null playlist");
            
            // The delete endpoint comes from the playlist's own tag, so deletion does not depend
            // on the form state.
            string deleteUrl = playlist[tagManager.Playlist.Delete]?.Value;
            Do.Assert(!string.IsNullOrEmpty(deleteUrl), "No delete endpoint to work with");

            // Any non-null response counts as success here, unlike add and create, which also
            // require WasSuccess; with ConfigureAwait(false) the notification may be raised on a
            // thread-pool thread.
            bool result = await client.MakePlaylistRequest(deleteUrl, cancellationTokenSource.Token).ConfigureAwait(false) != null;

            if (result)
            {
                NotifyPlaylistsChanged();
            }

            return result;
        }

        public async Task<IReadOnlyList<IMediaDatum>> GetAvailablePlaylists(IMediaMetadata itemToAdd, CancellationToken cancellationToken)
        {
            // Cleared before anything else so that, if this listing fails partway, add and create
            // cannot reuse the URL from an earlier item.
            currentItemAddToUrl = null;

            this.listRequestTokenSource.Reset();
            // The combined token cancels when the manager is disposed, when the list source is
            // reset, or when the caller cancels.
            using (var combinedSource = CancellationTokenSource.CreateLinkedTokenSource(
                cancellationTokenSource.Token
                , listRequestTokenSource.Token
                , cancellationToken))
            {
                CancellationToken token = combinedSource.Token;

                string deezerApiUrl = itemToAdd[tagManager.Playlist.AddTo]?.Value ?? string.Empty;
                if (string.IsNullOrEmpty(deezerApiUrl))
                {
                    // A missing tag raises an exception here rather than an assertion.
                    throw new Exception("Item does not have a playlist 'AddTo' tag");
                }

                IAirableObject result = await client.GetObject(deezerApiUrl, token);

                // The fetched object must be the playlist-selection form; the cast below relies on
                // it.
                Do.Assert(result.ItemId == "playlist-selection");

                PlaylistForm playlistSelectionForm = result as PlaylistForm;

                Do.Assert(playlistSelectionForm != null);

                currentItemAddToUrl = playlistSelectionForm.Url;
                Do.Assert(!string.IsNullOrEmpty(currentItemAddToUrl));

                // Both parameter names come from the same form, so they always match
                // currentItemAddToUrl.
                newPlaylistParamName = playlistSelectionForm.NewPlaylistField.ParameterId;
                existingPlaylistParamName = playlistSelectionForm.ExistingPlaylistField.ParameterId;

                var availablePlaylists = new List<IMediaDatum>(playlistSelectionForm.ExistingPlaylists.Count);

                foreach(PlaylistFormEntry entry in playlistSelectionForm.ExistingPlaylists)
                {
                    // Each form entry becomes a datum typed as a playlist, keyed by the entry Id
                    // that AddItemsToPlaylist later puts in its URL.
                    var playlistDatum = new MediaDatum(entry.Id
                        , new[]
                        {
                            tagManager.Playlist.Playlist
                        })
                    {
                        {
                            tagManager.Container.Title, entry.Title, false
                        }
                    };

                    // Every image adds another Artwork value, so an entry with three images yields
                    // three artwork values.
                    foreach (Airable.V2.Objects.Image image in entry.Images)
                    {
                        playlistDatum.Add(tagManager.Container.Artwork, image.Url, false);
                    }

                    availablePlaylists.Add(playlistDatum);
                }

                return availablePlaylists;
            }
        }

        public Task<IPlaylistRemoveResponse> RemoveItemsFromPlaylist(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToRemove)
        {
            // One request per item, all started at once; an item without a RemoveFrom tag counts
            // as removed.
            Task<bool>[] playlistTasks = new Task<bool>[itemsToRemove.Count];
            for (int i = 0; i < playlistTasks.Length; i++)
            {
                string removeUrl = itemsToRemove[i][tagManager.Playlist.RemoveFrom]?.Value;
                playlistTasks[i] = string.IsNullOrEmpty(removeUrl) 
                    ? Task.FromResult(true) 
                    : client.MakePlaylistRequest(removeUrl, cancellationTokenSource.Token)
                    .ContinueWith(t => !t.IsFaulted && !t.IsCanceled && t.Result!=null
                        , cancellationTokenSource.Token); 
            }
            
            return Task.WhenAll(playlistTasks)
                .ContinueWith<IPlaylistRemoveResponse>(t => {

                    // Kept as a guard, since the per-item continuations already map failures to
                    // false.
                    if (t.IsFaulted)
                    {
                        return new RemoveResponse(false);
                    }

                    bool success = true;
                    // Results are combined with AND: for [true, false, true] success is false and
                    // no change is announced.
                    foreach(bool result in t.Result) success &= result;
                    
                    if (success)
                    {
                        NotifyPlaylistsChanged();
                    }

                    return new RemoveResponse(success);
                }
                , cancellationTokenSource.Token 
                , TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled
                , TaskScheduler.Default);
        }
        
        /// <summary>
        /// Unsupported operations throw synchronously instead of returning a faulted task.
        /// </summary>
        public Task<IPlaylistClearResponse> ClearPlaylist(IMediaDatum playlist)
        {
            throw new NotSupportedException(kNotSupportedByAirable);
        }

        public Task<IPlaylistModifyResponse> ModifyPlaylistMetadata(IMediaDatum playlist, IMediaMetadata modificationInformation)
        {
            throw new NotSupportedException(kNotSupportedByAirable);
        }

        public Task<IPlaylistMoveResponse> MovePlaylistItems(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToMove, int afterIndex)
        {
            throw new NotSupportedException(kNotSupportedByAirable);
        }

        /// <summary>
        /// Positioned insertion is refused; only the append overload above is supported.
        /// </summary>
        public Task<IPlaylistAddResponse> AddItemsToPlaylist(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToAdd, int afterIndex)
        {
            throw new System.NotSupportedException("Not supported by Airable. Use AddItemsToPlaylist(playlist, itemsToAdd) instead.");
        }

        public Task<IPlaylistCreateResponse> CreatePlaylist(IMediaMetadata creationInformation)
        {
            throw new System.NotSupportedException("Not supported by Airable. Use CreatePlaylist(info, items) instead.");
        }
        
        /// <summary>
        /// A null payload suffices because subscribers only react to the signal.
        /// </summary>
        void NotifyPlaylistsChanged()
        {
            observablePlaylistsChanged?.OnNext(null);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// Cancellation comes before disposal so outstanding requests see their token cancelled
        /// instead of a disposed source.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();
                listRequestTokenSource.Dispose();
                observablePlaylistsChanged.Dispose();
            }
        }
        
        /// <summary>
        /// The response classes carry only a success flag; reading Response always throws.
        /// </summary>
        class AddResponse : IPlaylistAddResponse
        {
            public AddResponse(bool wasSuccess)
            {
                Success = wasSuccess;
            }
            public bool Success { get; }

            public IMediaDatum Response => throw new NotSupportedException(kNotSupportedByAirable);
        }

        class CreateResponse : IPlaylistCreateResponse
        {
            public CreateResponse(bool wasSuccess)
            {
                this.Success = wasSuccess;
            }

            public bool Success { get; }

            public IMediaDatum Response => throw new NotSupportedException(kNotSupportedByAirable);
        }

        class RemoveResponse : IPlaylistRemoveResponse
        {
            public RemoveResponse(bool wasSuccess)
            {
                this.Success = wasSuccess;
            }

            public bool Success { get; }

            public IMediaDatum Response => throw new NotSupportedException(kNotSupportedByAirable);
        }
    }
}
