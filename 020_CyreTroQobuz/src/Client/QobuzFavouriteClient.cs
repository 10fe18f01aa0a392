/*
 * Reads and edits the signed-in user's favourites over the shared session. List reads go through
 * the base class's GetSnapshot, which takes a request builder and a selector for the list in the
 * response. The id summary and the edits each run a single request and project its result in a
 * continuation. All edits pass through Send, which checks authentication and reduces the response
 * to its success flag.
 */
using System.Threading;
using System.Threading.Tasks;

using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Qobuz.Client
{
    /// <summary>
    /// The signed-in user's favourites. Every call throws before any request when the session is signed out.
    /// </summary>
    internal class QobuzFavouriteClient : QobuzClient, IQobuzFavouriteClient
    {
        /// <summary>
        /// With NotOnCanceled and NotOnFaulted, the projection runs only after a request that
        /// completed. If the request faults or is cancelled, the continuation is skipped and the
        /// returned task ends cancelled. ExecuteSynchronously runs the short projection on the
        /// thread that completed the request.
        /// </summary>
        private const TaskContinuationOptions kOnlyOnSuccess = TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.NotOnFaulted;

        public QobuzFavouriteClient(QobuzSession aQobuzSession)
            : base(aQobuzSession)
        {
        }

        public Task<ISnapshot<IAlbum>> GetUserFavouriteAlbums(CancellationToken cancellationToken)
        {
            // These methods are not async, so a throw from CheckAuthentication reaches the caller
            // directly instead of being stored in the returned task.
            CheckAuthentication();
            return GetSnapshot<FavouriteAlbumsResponse, Album, IAlbum>(requestFactory.GetFavouriteAlbums, r => r.Albums, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> GetUserFavouriteArtists(CancellationToken cancellationToken)
        {
            CheckAuthentication();
            return GetSnapshot<FavouriteArtistsResponse, Artist, IArtist>(requestFactory.GetFavouriteArtists, r => r.Artists, cancellationToken);
        }

        public Task<ISnapshot<IPlaylist>> GetUserFavouritePlaylists(CancellationToken cancellationToken)
        {
            CheckAuthentication();
            return GetSnapshot<FavouritePlaylistsResponse, Playlist, IPlaylist>(requestFactory.GetFavouritePlaylists, r => r.Playlists, cancellationToken);
        }

        public Task<ISnapshot<ITrack>> GetUserFavouriteTracks(CancellationToken cancellationToken)
        {
            CheckAuthentication();
            return GetSnapshot<FavouriteTracksResponse, Track, ITrack>(requestFactory.GetFavouriteTracks, r => r.Tracks, cancellationToken);
        }

        /// <summary>
        /// The ids of the favourite albums, artists and tracks, in one request.
        /// </summary>
        public Task<IFavouritesSummary> GetUserFavouriteIds(CancellationToken cancellationToken)
        {
            CheckAuthentication();
            // Only the Data of the response is kept. The token passed to ContinueWith also cancels
            // the result if it fires before the request completes.
            return ExecuteRequest<FavouritesSummary>(RestRequest.Get().WithUrl("favorite/getUserFavoriteIds"), cancellationToken)
                .ContinueWith<IFavouritesSummary>(t => t.Result.Data, cancellationToken, kOnlyOnSuccess, TaskScheduler.Default);
        }

        /// <summary>
        /// type is "album", "artist" or "track"; the id goes in album_ids, artist_ids or track_ids.
        /// </summary>
        public Task<bool> AddFavourite(string type, string id, CancellationToken cancellationToken)
        {
            // The query key is built from type, so type "album" with id "42" sends album_ids=42 to
            // favorite/create. The type is not checked here.
            return Send(RestRequest.Get().WithUrl("favorite/create").AddQueryString(type + "_ids", id), cancellationToken);
        }

        public Task<bool> RemoveFavourite(string type, string id, CancellationToken cancellationToken)
        {
            return Send(RestRequest.Get().WithUrl("favorite/delete").AddQueryString(type + "_ids", id), cancellationToken);
        }

        public Task<bool> SubscribePlaylist(string playlistId, bool subscribe, CancellationToken cancellationToken)
        {
            // subscribe true calls playlist/subscribe and false calls playlist/unsubscribe; both
            // send the id as playlist_id.
            return Send(RestRequest.Get().WithUrl(subscribe ? "playlist/subscribe" : "playlist/unsubscribe").AddQueryString("playlist_id", playlistId), cancellationToken);
        }

        private Task<bool> Send(IRestRequest request, CancellationToken cancellationToken)
        {
            CheckAuthentication();
            // The result is the response's WasSuccess flag, so a request that completes without
            // success gives false rather than an error.
            return ExecuteRequest(request, cancellationToken).ContinueWith(t => t.Result.WasSuccess, cancellationToken, kOnlyOnSuccess, TaskScheduler.Default);
        }
    }
}
