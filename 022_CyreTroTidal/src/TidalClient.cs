/*
 * Wraps an authenticated session in asynchronous calls to a music catalogue REST API: browsing,
 * search, artist and album lookups, user playlists, favourites, recommendations and mixes. Each
 * public method builds a request, either inline or through the request factory, and sends it
 * through one of the two ExecuteRequest helpers. A continuation then maps the response into the
 * interface type the caller expects. Paged lists go through GetSnapshot, which fetches a first
 * page of up to 50 items and returns a snapshot that answers later reads either from that page or,
 * through Read, from new requests in chunks of 50. Every request's token is linked to one
 * client-wide cancellation source, so Dispose cancels all in-flight work before it disposes the
 * session the client owns. Methods that check the session throw UnauthenticatedSessionException at
 * call time, before any request is sent, rather than through the returned task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.Tidal
{
    /// <summary>
    /// Owns the session passed in: Dispose cancels every outstanding request and then disposes that
    /// session, so a session must not be shared with another client that outlives this one.
    /// </summary>
    public class TidalClient : IDisposable, ITidalClient
    {
        /// <summary>
        /// Static, so it is shared by every instance. The constructor overwrites it from each new
        /// options object, and the last client constructed decides the base used by the static
        /// GetArtworkUri for all clients.
        /// </summary>
        private static string ImageResourcesBaseUri = TidalSessionOptions.kImageResourcesBaseUri;

        /// <summary>
        /// Does the actual request execution and holds the authentication state and user id that
        /// the guards and UserId read.
        /// </summary>
        private readonly TidalSession iTidalSession;
        /// <summary>
        /// Builds the requests whose URLs are not written inline here; it is created from the
        /// options' BaseUri in the constructor.
        /// </summary>
        private readonly TidalRequestFactory requestFactory;
        /// <summary>
        /// Parent of the linked token source made for each request. Cancelling it in Dispose
        /// cancels every request still in flight, whatever token the caller supplied.
        /// </summary>
        private readonly CancellationTokenSource iCancellationTokenSource;
        private readonly TidalSessionOptions iOptions;

        public const string kTidalCodec = "tidalhifi.com";

        /// <summary>
        /// Header that carries a playlist's ETag on every playlist edit below (update, add, remove,
        /// move).
        /// </summary>
        private const string kIfNoneMatchHeader = "If-None-Match";

        public TidalClient(TidalSession aTidalSession, TidalSessionOptions aOptions)
        {
            iTidalSession = aTidalSession;
            iOptions = aOptions;

            // The comparison only avoids a redundant write; the outcome is the same as assigning
            // unconditionally, namely the static base now follows these options.
            if (ImageResourcesBaseUri != aOptions.ImageResourcesBaseUri)
            {
                ImageResourcesBaseUri = aOptions.ImageResourcesBaseUri;
            }

            // Requests from the factory are relative to this base URI; the inline RestRequest
            // calls below use relative URL templates such as "users/{id}/favorites/albums".
            requestFactory = new TidalRequestFactory(aOptions.BaseUri);
            // Created once per client and never replaced, so after Dispose every later request is
            // linked to an already-cancelled state (see CreateLinkedSourceForRequest).
            iCancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Exposes the client-wide token so other internal code can stop its own work when this
        /// client is disposed.
        /// </summary>
        internal CancellationToken CancellationToken { get { return iCancellationTokenSource.Token; } }

        public bool IsAuthenticated { get => iTidalSession.IsAuthenticated; }

        /// <summary>
        /// Builds an image URI from an id by turning each hyphen into a path separator. For
        /// example, id "ab-cd-ef" with width 320 and height 240 gives
        /// "{base}/ab/cd/ef/320x240.jpg". A null id yields an empty string rather than an
        /// exception.
        /// </summary>
        internal static string GetArtworkUri(string aUnescapedId, uint aWidth, uint aHeight)
        {
            if (aUnescapedId == null)
            {
                return String.Empty;
            }

            // Width and height are written as given, with no check against any list of sizes.
            return String.Format("{0}/{1}/{2}x{3}.jpg", ImageResourcesBaseUri, aUnescapedId.Replace("-", "/"), aWidth, aHeight);
        }

        /// <summary>
        /// The session check runs before the task is created, so an unauthenticated caller gets an
        /// exception from the call itself, not a faulted task.
        /// </summary>
        public Task<Subscription> GetSubscription(CancellationToken cancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            var request = RestRequest
                    .Get()
                    .WithUrl("users/{userId}/subscription")
                    .AddUrlSegment("userId", UserId);

            // Reading Result on a faulted request rethrows its error wrapped in an
            // AggregateException, so the returned task faults with that wrapper. NotOnCanceled
            // makes the returned task cancelled once the caller's token is cancelled.
            // TaskScheduler.Default keeps the continuation off any ambient scheduler.
            return ExecuteRequest<Subscription>(request, cancellationToken)
                .ContinueWith(aTask => aTask.Result.Data, cancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        /// <summary>
        /// Browse roots come back as one unpaged list, so this uses GetListSnapshot rather than
        /// GetSnapshot, with no limit or offset added.
        /// </summary>
        public Task<ISnapshot<IBrowseRoot>> GetBrowseRoots(string type, CancellationToken cancellationToken)
        {
            // The lambda is passed in rather than a built request because GetListSnapshot calls
            // the factory function itself.
            return GetListSnapshot<BrowseRoot, IBrowseRoot>(() => RestRequest
                    .Get()
                    .WithUrl("{root}/")
                    .AddUrlSegment("root", type),
                aBrowseRoot =>
                {
                    // Stamps the requested root type on each root so that the Browse* overloads
                    // taking an IBrowseRoot can later rebuild the request from RootType and Path.
                    aBrowseRoot.RootType = type;

                    return aBrowseRoot;
                }
                , cancellationToken);
        }

        /// <summary>
        /// Throws when the session is not authenticated, so every overload below that reads UserId
        /// to fill in the user also throws synchronously in that state.
        /// </summary>
        public string UserId
        {
            get
            {
                if (!iTidalSession.IsAuthenticated)
                {
                    throw new UnauthenticatedSessionException();
                }

                return iTidalSession.UserId;
            }
        }

        /// <summary>
        /// The Browse* overloads all end in the four-argument form. The shorter ones supply null
        /// for the existing snapshot, and the IBrowseRoot forms unpack RootType and Path.
        /// </summary>
        public Task<ISnapshot<IPlaylist>> BrowsePlaylists(IBrowseRoot browseRoot, CancellationToken cancellationToken)
        {
            return BrowsePlaylists(browseRoot, null, cancellationToken);
        }

        public Task<ISnapshot<IPlaylist>> BrowsePlaylists(IBrowseRoot browseRoot, ISnapshot<IPlaylist> existingSnapshot, CancellationToken cancellationToken)
        {
            return BrowsePlaylists(browseRoot.RootType, browseRoot.Path, existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<IPlaylist>> BrowsePlaylists(string rootType, string path, CancellationToken cancellationToken)
        {
            return BrowsePlaylists(rootType, path, null, cancellationToken);
        }

        /// <summary>
        /// Passes a request factory and an identity cast to GetSnapshot, so the paged snapshot can
        /// rebuild the same request with a new limit and offset each time it reads beyond the first
        /// page.
        /// </summary>
        public Task<ISnapshot<IPlaylist>> BrowsePlaylists(string rootType, string path, ISnapshot<IPlaylist> existingSnapshot, CancellationToken cancellationToken)
        {
            return GetSnapshot<Playlist, IPlaylist>(
                () => requestFactory.GetBrowseRootPlaylists(rootType, path),
                aItem => aItem,
                existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> BrowseArtists(IBrowseRoot browseRoot, CancellationToken cancellationToken)
        {
            return BrowseArtists(browseRoot.RootType, browseRoot.Path, null, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> BrowseArtists(IBrowseRoot browseRoot, ISnapshot<IArtist> existingSnapshot, CancellationToken cancellationToken)
        {
            return BrowseArtists(browseRoot.RootType, browseRoot.Path, existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> BrowseArtists(string rootType, string path, CancellationToken cancellationToken)
        {
            return BrowseArtists(rootType, path, null, cancellationToken);
        }

        /// <summary>
        /// Same shape as BrowsePlaylists, with Artist items cast to IArtist.
        /// </summary>
        public Task<ISnapshot<IArtist>> BrowseArtists(string rootType, string path, ISnapshot<IArtist> existingSnapshot, CancellationToken cancellationToken)
        {
            return GetSnapshot<Artist, IArtist>(
                () => requestFactory.GetBrowseRootArtists(rootType, path),
                aItem => aItem,
                existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<IAlbum>> BrowseAlbums(IBrowseRoot browseRoot, CancellationToken cancellationToken)
        {
            return BrowseAlbums(browseRoot, null, cancellationToken);
        }

        public Task<ISnapshot<IAlbum>> BrowseAlbums(IBrowseRoot browseRoot, ISnapshot<IAlbum> existingSnapshot, CancellationToken cancellationToken)
        {
            return BrowseAlbums(browseRoot.RootType, browseRoot.Path, existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<IAlbum>> BrowseAlbums(string rootType, string path, CancellationToken cancellationToken)
        {
            return BrowseAlbums(rootType, path, null, cancellationToken);
        }

        /// <summary>
        /// Same shape as BrowsePlaylists, with Album items cast to IAlbum.
        /// </summary>
        public Task<ISnapshot<IAlbum>> BrowseAlbums(string rootType, string path, ISnapshot<IAlbum> existingSnapshot, CancellationToken cancellationToken)
        {
            return GetSnapshot<Album, IAlbum>(
                () => requestFactory.GetBrowseRootAlbums(rootType, path),
                aItem => aItem,
                existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<ITrack>> BrowseTracks(IBrowseRoot browseRoot, CancellationToken cancellationToken)
        {
            return BrowseTracks(browseRoot, null, cancellationToken);
        }

        public Task<ISnapshot<ITrack>> BrowseTracks(IBrowseRoot browseRoot, ISnapshot<ITrack> existingSnapshot, CancellationToken cancellationToken)
        {
            return BrowseTracks(browseRoot.RootType, browseRoot.Path, existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<ITrack>> BrowseTracks(string rootType, string path, CancellationToken cancellationToken)
        {
            return BrowseTracks(rootType, path, null, cancellationToken);
        }

        /// <summary>
        /// Same shape as BrowsePlaylists. Because the source type is Track, ExecuteRequest also
        /// stamps OriginalIndex on each track page.
        /// </summary>
        public Task<ISnapshot<ITrack>> BrowseTracks(string rootType, string path, ISnapshot<ITrack> existingSnapshot, CancellationToken cancellationToken)
        {
            return GetSnapshot<Track, ITrack>(
                () => requestFactory.GetBrowseRootTracks(rootType, path),
                aItem => aItem,
                existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<IPlaylist>> GetUserPlaylists(CancellationToken cancellationToken)
        {
            return GetUserPlaylists(null, cancellationToken);
        }

        /// <summary>
        /// Reads UserId, which throws when not authenticated, before the explicit-user overload
        /// makes its own session check.
        /// </summary>
        public Task<ISnapshot<IPlaylist>> GetUserPlaylists(ISnapshot<IPlaylist> existingSnapshot, CancellationToken cancellationToken)
        {
            return GetUserPlaylists(UserId, existingSnapshot, cancellationToken);
        }

        /// <summary>
        /// The session check applies even when a user id is given explicitly, so another user's
        /// playlists cannot be listed without a session.
        /// </summary>
        public Task<ISnapshot<IPlaylist>> GetUserPlaylists(string userId, ISnapshot<IPlaylist> existingSnapshot, CancellationToken cancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            return GetSnapshot<Playlist, IPlaylist>(
                () => requestFactory.GetUserPlaylists(userId),
                aItem => aItem,
                existingSnapshot, cancellationToken);
        }

        /// <summary>
        /// Returns the created playlist as the service echoes it back, with the response ETag
        /// attached when present.
        /// </summary>
        public Task<IPlaylist> CreateUserPlaylist(string title, string description, CancellationToken cancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            // Title is always sent, even if null or empty. The description is added only when it
            // has content.
            var request = RestRequest.Post()
                .WithUrl("users/{id}/playlists")
                .AddUrlSegment("id", UserId)
                .AddToRequestBody("title", title);

            if (!string.IsNullOrEmpty(description))
            {
                request.AddToRequestBody("description", description);
            }

            // set the ETAG on the created playlist so that it can be modified without GETing
            // the playlist first
            return ExecuteRequest<Playlist>(request, cancellationToken)
                .ContinueWith<IPlaylist>(t => {
                    // GetAwaiter().GetResult() rethrows a failed request's original exception
                    // rather than an AggregateException, so the returned task faults with that
                    // exception. After that check, t.Result is known to be available.
                    if (!string.IsNullOrEmpty(t.GetAwaiter().GetResult().ETag))
                    {
                        t.Result.Data.ETag = t.Result.ETag;
                    }

                    return t.Result.Data;
                }, cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        /// <summary>
        /// A null playlist gives a null uuid, which then meets the emptiness check in the string
        /// overload.
        /// </summary>
        public Task<bool> DeleteUserPlaylist(IPlaylist playlist, CancellationToken cancellationToken)
        {
            return DeleteUserPlaylist(playlist?.Uuid, cancellationToken);
        }

        /// <summary>
        /// Deletes by uuid and reports the response's WasSuccess; it does not remove the playlist
        /// from any snapshot already handed out.
        /// </summary>
        public Task<bool> DeleteUserPlaylist(string uuid, CancellationToken cancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            // This check comes after the session check, so an unauthenticated call fails with
            // UnauthenticatedSessionException first.
            Do.Assert(!string.IsNullOrEmpty(uuid), "Playlist ID is empty");

            var request = RestRequest.Delete()
                .WithUrl("playlists/{id}")
                .AddUrlSegment("id", uuid);

            // A failed request passes its error on to the caller. A completed request reports
            // its outcome only through WasSuccess. The other playlist edits below follow the same
            // rule.
            return ExecuteRequest(request, cancellationToken)
                .ContinueWith(t => t.GetAwaiter().GetResult().WasSuccess, cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        /// <summary>
        /// Posts changes to an existing playlist, sending its ETag in the If-None-Match header.
        /// Title and description are sent only when non-empty, so passing an empty value leaves
        /// that field out of the request rather than clearing it.
        /// </summary>
        public Task<bool> UpdateUserPlaylist(string uuid, string playlistETag, string playlistTitle, string playlistDescription, CancellationToken cancellationToken)
        {
            var request = RestRequest.Post()
                .WithUrl("playlists/{id}")
                .AddUrlSegment("id", uuid)
                .AddHeader(kIfNoneMatchHeader, playlistETag);

            // If both title and description are empty, the request carries no body fields at all.
            if (!string.IsNullOrEmpty(playlistTitle))
            {
                request.AddToRequestBody("title", playlistTitle);
            }

            if (!string.IsNullOrEmpty(playlistDescription))
            {
                request.AddToRequestBody("description", playlistDescription);
            }

            return ExecuteRequest(request, cancellationToken)
                .ContinueWith(t => t.GetAwaiter().GetResult().WasSuccess, cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        /// <summary>
        /// Adds tracks by id to an existing playlist. The playlist's ETag goes in If-None-Match,
        /// and the outcome is reported through WasSuccess, as for the other playlist edits.
        /// </summary>
        public Task<bool> AddPlaylistTracks(string playlistId, string playlistETag, IReadOnlyList<string> trackIds, int afterIndex, CancellationToken cancellationToken)
        {
            Do.Assert(!string.IsNullOrEmpty(playlistId), "NULL or empty playlist ID");
            Do.Assert(trackIds != null && trackIds.Count > 0, "No tracks to add");

            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            // Empty or null ids are dropped before joining. For example, ["12", "", "34"] becomes
            // "12,34". If every id is blank, an empty itemIds string is sent.
            var tracks = string.Join(",", trackIds.Where(s => !string.IsNullOrEmpty(s)));  // remove blank entries

            var request = RestRequest.Post()
                .WithUrl("playlists/{uuid}/items")
                .AddHeader(kIfNoneMatchHeader, playlistETag)
                .AddUrlSegment("uuid", playlistId)
                .AddToRequestBody("itemIds", tracks)
                .AddToRequestBody("onArtifactNotFound", "FAIL");    // fail the operation if a track is not found

            // A negative afterIndex sends no toIndex field, leaving the position to the service.
            // Zero or more is sent as the target index.
            if (afterIndex >= 0)
            {
                request = request.AddToRequestBody("toIndex", afterIndex);
            }

            return ExecuteRequest(request, cancellationToken)
                .ContinueWith(t => t.GetAwaiter().GetResult().WasSuccess, cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        /// <summary>
        /// Removes a contiguous run of items. The run is described in the path, not the body.
        /// </summary>
        public Task<bool> RemovePlaylistTracks(string playlistId, string playlistEtag, uint startingIndex, uint count, CancellationToken cancellationToken)
        {
            Do.Assert(!String.IsNullOrEmpty(playlistId), "NULL or empty playlistId");

            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            // Start and count fill one path segment separated by a comma. For example, start 3 and
            // count 2 give "playlists/{uuid}/items/3,2".
            var request = RestRequest.Delete()
                .WithUrl("playlists/{uuid}/items/{start},{count}")
                .AddHeader(kIfNoneMatchHeader, playlistEtag)
                .AddUrlSegment("uuid", playlistId)
                .AddUrlSegment("start", startingIndex)
                .AddUrlSegment("count", count);

            return ExecuteRequest(request, cancellationToken)
                .ContinueWith(t => t.GetAwaiter().GetResult().WasSuccess, cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        /// <summary>
        /// Moves playlist items. Unlike the add and remove methods it has no emptiness check on the
        /// playlist id, and the destination goes in the body as toIndex.
        /// </summary>
        public Task<bool> MovePlaylistItems(string playlistId, string playlistEtag, uint fromIndex, uint toIndex, CancellationToken cancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            var request = RestRequest.Post()
                .WithUrl("playlists/{uuid}/items/{fromIndex},{fromIndex}")
                .AddHeader(kIfNoneMatchHeader, playlistEtag)
                .AddUrlSegment("uuid", playlistId)
                .AddUrlSegment("fromIndex", fromIndex)
                .AddToRequestBody("toIndex", toIndex);

            return ExecuteRequest(request, cancellationToken)
                .ContinueWith(t => t.GetAwaiter().GetResult().WasSuccess, cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        /// <summary>
        /// Copies the response ETag onto the returned playlist when one was sent, so the result can
        /// be passed straight to the edit methods above.
        /// </summary>
        public Task<IPlaylist> GetPlaylist(String uuId, CancellationToken cancellationToken)
        {
            return ExecuteRequest<Playlist>(requestFactory.GetPlaylist(uuId), cancellationToken)
                .ContinueWith<IPlaylist>(t => {
                    // As in CreateUserPlaylist, GetAwaiter().GetResult() lets a failed fetch fault
                    // the returned task with its original exception.
                    if (!String.IsNullOrEmpty(t.GetAwaiter().GetResult().ETag))
                    {
                        t.Result.Data.ETag = t.Result.ETag;
                    }

                    return t.Result.Data;
                }, cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        public Task<IArtist> GetArtist(uint id, CancellationToken cancellationToken)
        {
            // ExecuteSynchronously runs this light cast on the thread that completed the request,
            // avoiding a second scheduling hop.
            return ExecuteRequest<Artist>(requestFactory.GetArtist(id), cancellationToken)
                .ContinueWith(task => task.Result.Data as IArtist,
                    cancellationToken,
                    TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        public Task<IAlbum> GetAlbum(uint id, CancellationToken cancellationToken)
        {
            return ExecuteRequest<Album>(requestFactory.GetAlbum(id), cancellationToken)
                .ContinueWith(t => t.Result.Data as IAlbum, cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        /// <summary>
        /// Fetches an album's credits as one unpaged list rather than a snapshot.
        /// </summary>
        public Task<IEnumerable<IContributorEntry>> GetAlbumContributors(uint albumId, CancellationToken cancellationToken)
        {
            var request = RestRequest.Get()
                .WithUrl("albums/{id}/credits")
                .AddUrlSegment("id", albumId);

            // Deserialized as a concrete List so each entry can be prepared before it is exposed
            // through its interface.
            return ExecuteRequest<List<ContributorEntry>>(request, cancellationToken)
                .ContinueWith(t =>
                {
                    var contributors = t.Result.Data;
                    var returnEntries = new List<IContributorEntry>();
                    foreach (var entry in contributors)
                    {
                        // Each entry is given this client before it is exposed. The entry then has
                        // this client's cancellation state, and stops being usable in the same way
                        // once this client is disposed.
                        entry.Deserialize(this);
                        returnEntries.Add(entry);
                    }

                    // The cast fixes the continuation's result type to the interface enumerable
                    // the method promises.
                    return (IEnumerable<IContributorEntry>)returnEntries;
                }, cancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        public Task<IArtistBiography> GetArtistBio(uint artistId, bool includeImageLink, CancellationToken cancellationToken)
        {
            // includeImageLink is forwarded to the factory, which decides how the request reflects
            // it.
            return ExecuteRequest<ArtistBiography>(requestFactory.GetArtistBio(artistId, includeImageLink), cancellationToken)
                .ContinueWith(t => t.Result.Data as IArtistBiography, cancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        /// <summary>
        /// Size of the first page GetSnapshot fetches and caches. It is also the largest count at
        /// index 0 that a snapshot can answer without another request.
        /// </summary>
        private static readonly int aFixedCount = 50;

        public Task<ISnapshot<ITrack>> GetArtistsTopTracks(uint artistId, CancellationToken cancellationToken)
        {
            return GetArtistsTopTracks(artistId, null, cancellationToken);
        }

        /// <summary>
        /// Top tracks are paged through GetSnapshot like the browse lists; the first page is
        /// requested as soon as the method is called.
        /// </summary>
        public Task<ISnapshot<ITrack>> GetArtistsTopTracks(uint artistId, ISnapshot<ITrack> existingSnapshot, CancellationToken cancellationToken)
        {
            return GetSnapshot<Track, ITrack>(
                () => requestFactory.GetArtistTopTracks(artistId),
                aItem => aItem,
                existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<IAlbum>> GetArtistAlbums(uint artistId, EAlbumTypeFilter typeFilter, CancellationToken cancellationToken)
        {
            return GetArtistAlbums(artistId, typeFilter, null, cancellationToken);
        }

        /// <summary>
        /// typeFilter goes only to the request factory; the results are not filtered again here.
        /// </summary>
        public Task<ISnapshot<IAlbum>> GetArtistAlbums(uint artistId, EAlbumTypeFilter typeFilter, ISnapshot<IAlbum> existingSnapshot, CancellationToken cancellationToken)
        {
            return GetSnapshot<Album, IAlbum>(
                () => requestFactory.GetArtistAlbums(artistId, typeFilter),
                aItem => aItem,
                existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<ITrack>> GetAlbumTracks(uint albumId, CancellationToken cancellationToken)
        {
            return GetAlbumTracks(albumId, null, cancellationToken);
        }

        public Task<ISnapshot<ITrack>> GetAlbumTracks(uint albumId, ISnapshot<ITrack> existingSnapshot, CancellationToken cancellationToken)
        {
            return GetSnapshot<Track, ITrack>(
                () => requestFactory.GetAlbumTracks(albumId),
                aItem => aItem,
                existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> GetSimiliarArtists(uint artistId, CancellationToken cancellationToken)
        {
            return GetSimiliarArtists(artistId, null, cancellationToken);
        }

        /// <summary>
        /// The similar, followers, related and influencers lookups below differ only in the final
        /// path segment of the inline request.
        /// </summary>
        public Task<ISnapshot<IArtist>> GetSimiliarArtists(uint artistId, ISnapshot<IArtist> existingSnapshot, CancellationToken cancellationToken)
        {
            return GetSnapshot<Artist, IArtist>(
                () => RestRequest
                        .Get()
                        .WithUrl("artists/{id}/similar")
                        .AddUrlSegment("id", artistId),
                aItem => aItem,
                existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> GetArtistFollowers(uint artistId, CancellationToken cancellationToken)
        {
            return GetArtistFollowers(artistId, null, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> GetArtistFollowers(uint artistId, ISnapshot<IArtist> existingSnapshot, CancellationToken cancellationToken)
        {
            return GetSnapshot<Artist, IArtist>(
                () => RestRequest
                        .Get()
                        .WithUrl("artists/{id}/followers")
                        .AddUrlSegment("id", artistId),
                aItem => aItem,
                existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> GetRelatedArtists(uint artistId, CancellationToken cancellationToken)
        {
            return GetRelatedArtists(artistId, null, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> GetRelatedArtists(uint artistId, ISnapshot<IArtist> existingSnapshot, CancellationToken cancellationToken)
        {
            return GetSnapshot<Artist, IArtist>(
                () => RestRequest.Get()
                        .WithUrl("artists/{id}/related")
                        .AddUrlSegment("id", artistId),
                aItem => aItem,
                existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> GetArtistInfluencers(uint artistId, CancellationToken cancellationToken)
        {
            return GetArtistInfluencers(artistId, null, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> GetArtistInfluencers(uint artistId, ISnapshot<IArtist> existingSnapshot, CancellationToken cancellationToken)
        {
            return GetSnapshot<Artist, IArtist>(
                () => RestRequest.Get()
                        .WithUrl("artists/{id}/influencers")
                        .AddUrlSegment("id", artistId),
                aItem => aItem,
                existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<ITrack>> GetPlaylistTracks(string aPlaylistId, CancellationToken aCancellationToken)
        {
            return GetPlaylistTracks(aPlaylistId, null, aCancellationToken);
        }

        /// <summary>
        /// Because the source type is Track, each page's tracks get OriginalIndex values from the
        /// page offset, so positions stay correct for pages fetched out of order.
        /// </summary>
        public Task<ISnapshot<ITrack>> GetPlaylistTracks(string aPlaylistId, ISnapshot<ITrack> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            return GetSnapshot<Track, ITrack>(
                () => requestFactory.GetPlaylistTracks(aPlaylistId),
                aItem => aItem,
                aExistingSnapshot, aCancellationToken);
        }

        /// <summary>
        /// Mixes come back nested inside a page layout, so this reads one list from it instead of
        /// paging through GetSnapshot.
        /// </summary>
        public Task<ISnapshot<IMix>> GetUserMixes(CancellationToken aCancellationToken)
        {
            return ExecuteRequest<MixesResponse>(requestFactory.GetUserMixes(), aCancellationToken)
                .ContinueWith(aTask => {
                    // Walks the first row, its first module, and that module's paged list. A
                    // missing link at any step gives null, which becomes an empty list on the next
                    // line. Mixes whose MixType is "VIDEO_DAILY_MIX" are dropped.
                    var mixes = aTask.Result.Data.Rows.FirstOrDefault()?.Modules.FirstOrDefault()?.PagedList?.Mixes?.Where(mix => mix.MixType != "VIDEO_DAILY_MIX")?.ToList();

                    // Wraps the list in a ListSnapshot with an identity cast, so callers get the
                    // same ISnapshot shape as the paged methods.
                    return (ISnapshot<IMix>) new ListSnapshot<IMix, IMix>(mixes ?? (IList<IMix>) Array.Empty<IMix>(), item => item);
                }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        public Task<ISnapshot<ITrack>> GetMixTracks(string mixId, CancellationToken aCancellationToken)
        {
            // Each MixResponse item wraps its track, so the cast function unwraps Item. No
            // existing snapshot is passed. Because the source type is not Track, ExecuteRequest
            // does not stamp OriginalIndex on these items.
            return GetSnapshot<MixResponse, ITrack>(
                () => requestFactory.GetMixTracks(mixId),
                aItem => aItem.Item,
                null,
                aCancellationToken);
        }

        public Task<ISnapshot<IAlbum>> SearchAlbums(string query, CancellationToken cancellationToken)
        {
            return SearchAlbums(query, null, cancellationToken);
        }

        public Task<ISnapshot<IAlbum>> SearchAlbums(string query, ISnapshot<IAlbum> existingSnapshot, CancellationToken cancellationToken)
        {
            // The query goes in the query string; GetSnapshot then adds limit and offset next to
            // it on every page request.
            return GetSnapshot<Album, IAlbum>(
                () => RestRequest
                        .Get()
                        .WithUrl("search/albums")
                        .AddQueryString("query", query),
                aItem => aItem,
                existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> SearchArtists(string query, CancellationToken cancellationToken)
        {
            return SearchArtists(query, null, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> SearchArtists(string query, ISnapshot<IArtist> existingSnapshot, CancellationToken cancellationToken)
        {
            return GetSnapshot<Artist, IArtist>(
                () => RestRequest
                        .Get()
                        .WithUrl("search/artists")
                        .AddQueryString("query", query),
                aItem => aItem,
                existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<ITrack>> SearchTracks(string query, CancellationToken cancellationToken)
        {
            return SearchTracks(query, null, cancellationToken);
        }

        public Task<ISnapshot<ITrack>> SearchTracks(string query, ISnapshot<ITrack> existingSnapshot, CancellationToken cancellationToken)
        {
            return GetSnapshot<Track, ITrack>(
                () => RestRequest
                        .Get()
                        .WithUrl("search/tracks")
                        .AddQueryString("query", query),
                aItem => aItem,
                existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<IPlaylist>> SearchPlaylists(string query, CancellationToken cancellationToken)
        {
            return SearchPlaylists(query , null, cancellationToken);
        }

        public Task<ISnapshot<IPlaylist>> SearchPlaylists(string query, ISnapshot<IPlaylist> existingSnapshot, CancellationToken cancellationToken)
        {
            return GetSnapshot<Playlist, IPlaylist>(
                () => RestRequest
                        .Get()
                        .WithUrl("search/playlists")
                        .AddQueryString("query", query),
                aItem => aItem,
                existingSnapshot, cancellationToken);
        }

        /// <summary>
        /// Top hits come back as one response, so they form a ListSnapshot and are not paged.
        /// </summary>
        public Task<ISnapshot<ITopHit>> SearchAll(string query, CancellationToken cancellationToken)
        {
            // Hits whose Type is "VIDEOS" are removed before the snapshot is built, so its total
            // counts only the kept hits.
            return ExecuteRequest<TopHitResponse>(requestFactory.SearchTopHits(query), cancellationToken)
                .ContinueWith(aTask => (ISnapshot<ITopHit>) new ListSnapshot<TopHit, ITopHit>(aTask.Result.Data.TopHits.Where(hit => hit.Type != "VIDEOS").ToList(), item => item),
                    cancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        public Task<ISnapshot<ITrack>> GetTrackRadio(uint trackId, CancellationToken cancellationToken)
        {
            return GetTrackRadio(trackId, null, cancellationToken);
        }

        public Task<ISnapshot<ITrack>> GetTrackRadio(uint trackId, ISnapshot<ITrack> existingSnapshot, CancellationToken cancellationToken)
        {
            // Radio tracks are paged the same way as the other track lists and also get
            // OriginalIndex from their page offset.
            return GetSnapshot<Track, ITrack>(
                () => RestRequest.Get()
                        .WithUrl("tracks/{id}/radio")
                        .AddUrlSegment("id", trackId),
                item => item, existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<IAlbum>> GetUserFavouriteAlbums(CancellationToken cancellationToken)
        {
            return GetUserFavouriteAlbums(null, cancellationToken);
        }

        /// <summary>
        /// Fills in the session's user through UserId, which throws when not authenticated.
        /// </summary>
        public Task<ISnapshot<IAlbum>> GetUserFavouriteAlbums(ISnapshot<IAlbum> existingSnapshot, CancellationToken cancellationToken)
        {
            return GetUserFavouriteAlbums(UserId, existingSnapshot, cancellationToken);
        }

        /// <summary>
        /// Returns the favourites id summary in a single request instead of four paged lists.
        /// </summary>
        public Task<FavouritesSummary> GetUserFavourites(CancellationToken cancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            var request = RestRequest.Get()
                .WithUrl("users/{id}/favorites/ids")
                .AddUrlSegment("id", UserId);

            // As in GetSubscription, a failed request faults the returned task through Result and
            // its AggregateException wrapper.
            return ExecuteRequest<FavouritesSummary>(request, cancellationToken)
                .ContinueWith(aTask => aTask.Result.Data, cancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        /// <summary>
        /// Favourites arrive wrapped with their creation time. The cast step moves that time onto
        /// the album and returns the album itself, so the snapshot holds IAlbum values.
        /// </summary>
        public Task<ISnapshot<IAlbum>> GetUserFavouriteAlbums(string userId, ISnapshot<IAlbum> existingSnapshot, CancellationToken cancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            // The source type is Favourite<Album>, so the page-offset indexing in ExecuteRequest
            // does not apply to these items.
            return GetSnapshot<Favourite<Album>, IAlbum>(
                () => requestFactory.GetFavouriteAlbums(userId),
                aSrc =>
                {
                    aSrc.Item.FavouritedAt = aSrc.Created; // set the 'Favourited Date' on the back of the child object

                    return aSrc.Item;
                },
                existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<IPlaylist>> GetUserFavouritePlaylists(CancellationToken cancellationToken)
        {
            return GetUserFavouritePlaylists(null, cancellationToken);
        }

        public Task<ISnapshot<IPlaylist>> GetUserFavouritePlaylists(ISnapshot<IPlaylist> existingSnapshot, CancellationToken cancellationToken)
        {
            return GetUserFavouritePlaylists(UserId, existingSnapshot, cancellationToken);
        }

        /// <summary>
        /// Same pattern as favourite albums, over playlists.
        /// </summary>
        public Task<ISnapshot<IPlaylist>> GetUserFavouritePlaylists(string userId, ISnapshot<IPlaylist> existingSnapshot, CancellationToken cancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            return GetSnapshot<Favourite<Playlist>, IPlaylist>(
                () => requestFactory.GetFavouritePlaylists(userId),
                aSrc =>
                {
                    aSrc.Item.FavouritedAt = aSrc.Created; // set the 'Favourited Date' on the back of the child object

                    return aSrc.Item;
                },
                existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<ITrack>> GetUserFavouriteTracks(CancellationToken cancellationToken)
        {
            return GetUserFavouriteTracks(null, cancellationToken);
        }

        public Task<ISnapshot<ITrack>> GetUserFavouriteTracks(ISnapshot<ITrack> existingSnapshot, CancellationToken cancellationToken)
        {
            return GetUserFavouriteTracks(UserId, existingSnapshot, cancellationToken);
        }

        /// <summary>
        /// The source type is Favourite&lt;Track&gt;, not Track, so ExecuteRequest's OriginalIndex
        /// stamping does not reach these tracks.
        /// </summary>
        public Task<ISnapshot<ITrack>> GetUserFavouriteTracks(string userId, ISnapshot<ITrack> existingSnapshot, CancellationToken cancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            return GetSnapshot<Favourite<Track>, ITrack>(
                () => requestFactory.GetFavouriteTracks(userId),
                aSrc =>
                {
                    aSrc.Item.FavouritedAt = aSrc.Created; // set the 'Favourited Date' on the back of the child object

                    return aSrc.Item;
                },
                existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> GetUserFavouriteArtists(CancellationToken cancellationToken)
        {
            return GetUserFavouriteArtists(null, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> GetUserFavouriteArtists(ISnapshot<IArtist> existingSnapshot, CancellationToken cancellationToken)
        {
            return GetUserFavouriteArtists(UserId, existingSnapshot, cancellationToken);
        }

        /// <summary>
        /// Same pattern as favourite albums, over artists.
        /// </summary>
        public Task<ISnapshot<IArtist>> GetUserFavouriteArtists(string userId, ISnapshot<IArtist> existingSnapshot, CancellationToken cancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            return GetSnapshot<Favourite<Artist>, IArtist>(
                () => requestFactory.GetFavouriteArtists(userId),
                aSrc =>
                {
                    aSrc.Item.FavouritedAt = aSrc.Created; // set the 'Favourited Date' on the back of the child object

                    return aSrc.Item;
                },
                existingSnapshot, cancellationToken);
        }

        /// <summary>
        /// Reads UserId, so an unauthenticated call throws here even though the explicit-user
        /// overload has no session check of its own.
        /// </summary>
        public Task<bool> AddUserFavouriteAlbum(uint albumId, CancellationToken cancellationToken)
        {
            return AddUserFavouriteAlbum(UserId, albumId, cancellationToken);
        }

        public Task<bool> AddUserFavouriteAlbum(string userId, uint albumId, CancellationToken cancellationToken)
        {
            var request = RestRequest.Post()
                .WithUrl("users/{id}/favorites/albums")
                .AddUrlSegment("id", userId)
                .AddToRequestBody("albumId", albumId);

            // OnlyOnRanToCompletion means a failed or cancelled request leaves the returned task
            // cancelled rather than faulted. Callers see success or failure only through
            // WasSuccess after a completed request. Each favourite add and delete below does the
            // same.
            return ExecuteRequest(request, cancellationToken)
                .ContinueWith(t => t.Result.WasSuccess, cancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
        }

        public Task<bool> DeleteUserFavouriteAlbum(uint albumId, CancellationToken cancellationToken)
        {
            return DeleteUserFavouriteAlbum(UserId, albumId, cancellationToken);
        }

        public Task<bool> DeleteUserFavouriteAlbum(string userId, uint albumId, CancellationToken cancellationToken)
        {
            // The album id fills a path segment here, whereas the add form sends it in the body.
            var request = RestRequest.Delete()
                .WithUrl("users/{id}/favorites/albums/{albumId}")
                .AddUrlSegment("id", userId)
                .AddUrlSegment("albumId", albumId);

            return ExecuteRequest(request, cancellationToken)
                .ContinueWith(t => t.Result.WasSuccess, cancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
        }

        public Task<bool> AddUserFavouriteArtist(uint artistId, CancellationToken cancellationToken)
        {
            return AddUserFavouriteArtist(UserId, artistId, cancellationToken);
        }

        public Task<bool> AddUserFavouriteArtist(string userId, uint artistId, CancellationToken cancellationToken)
        {
            var request = RestRequest.Post()
                .WithUrl("users/{id}/favorites/artists")
                .AddUrlSegment("id", userId)
                .AddToRequestBody("artistId", artistId);

            return ExecuteRequest(request, cancellationToken)
                .ContinueWith(t => t.Result.WasSuccess, cancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
        }

        public Task<bool> DeleteUserFavouriteArtist(uint artistId, CancellationToken cancellationToken)
        {
            return DeleteUserFavouriteArtist(UserId, artistId, cancellationToken);
        }

        public Task<bool> DeleteUserFavouriteArtist(string userId, uint artistId, CancellationToken cancellationToken)
        {
            var request = RestRequest.Delete()
                .WithUrl("users/{id}/favorites/artists/{artistId}")
                .AddUrlSegment("id", userId)
                .AddUrlSegment("artistId", artistId);

            return ExecuteRequest(request, cancellationToken)
                .ContinueWith(t => t.Result.WasSuccess, cancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
        }

        public Task<bool> AddUserFavouritePlaylist(string playlistUuid, CancellationToken cancellationToken)
        {
            return AddUserFavouritePlaylist(UserId, playlistUuid, cancellationToken);
        }

        public Task<bool> AddUserFavouritePlaylist(string userId, string playlistUuid, CancellationToken cancellationToken)
        {
            // Playlists are favourited by uuid string, while albums, artists and tracks use
            // numeric ids.
            var request = RestRequest.Post()
                .WithUrl("users/{id}/favorites/playlists")
                .AddUrlSegment("id", userId)
                .AddToRequestBody("uuid", playlistUuid);

            return ExecuteRequest(request, cancellationToken)
                .ContinueWith(t => t.Result.WasSuccess, cancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
        }

        public Task<bool> DeleteUserFavouritePlaylist(string playlistUuid, CancellationToken cancellationToken)
        {
            return DeleteUserFavouritePlaylist(UserId, playlistUuid, cancellationToken);
        }

        public Task<bool> DeleteUserFavouritePlaylist(string userId, string playlistUuid, CancellationToken cancellationToken)
        {
            var request = RestRequest.Delete()
                .WithUrl("users/{id}/favorites/playlists/{uuid}")
                .AddUrlSegment("id", userId)
                .AddUrlSegment("uuid", playlistUuid);

            return ExecuteRequest(request, cancellationToken)
                .ContinueWith(t => t.Result.WasSuccess, cancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
        }

        public Task<bool> AddUserFavouriteTrack(uint trackId, CancellationToken cancellationToken)
        {
            return AddUserFavouriteTrack(UserId, trackId, cancellationToken);
        }

        public Task<bool> AddUserFavouriteTrack(string userId, uint trackId, CancellationToken cancellationToken)
        {
            var request = RestRequest.Post()
                .WithUrl("users/{id}/favorites/tracks")
                .AddUrlSegment("id", userId)
                .AddToRequestBody("trackId", trackId);

            return ExecuteRequest(request, cancellationToken)
                .ContinueWith(t => t.Result.WasSuccess, cancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
        }

        public Task<bool> DeleteUserFavouriteTrack(uint trackId, CancellationToken cancellationToken)
        {
            return DeleteUserFavouriteTrack(UserId, trackId, cancellationToken);
        }

        public Task<bool> DeleteUserFavouriteTrack(string userId, uint trackId, CancellationToken cancellationToken)
        {
            var request = RestRequest.Delete()
                .WithUrl("users/{id}/favorites/tracks/{trackId}")
                .AddUrlSegment("id", userId)
                .AddUrlSegment("trackId", trackId);

            return ExecuteRequest(request, cancellationToken)
                .ContinueWith(t => t.Result.WasSuccess, cancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
        }

        public Task<ISnapshot<IAlbum>> GetUserRecommendedAlbums(CancellationToken cancellationToken)
        {
            return GetUserRecommendedAlbums(null, cancellationToken);
        }

        public Task<ISnapshot<IAlbum>> GetUserRecommendedAlbums(ISnapshot<IAlbum> existingSnapshot, CancellationToken cancellationToken)
        {
            return GetUserRecommendedAlbums(UserId, existingSnapshot, cancellationToken);
        }

        /// <summary>
        /// Recommendations are paged through GetSnapshot with an inline request. The user check
        /// applies even when a user id is given.
        /// </summary>
        public Task<ISnapshot<IAlbum>> GetUserRecommendedAlbums(string userId, ISnapshot<IAlbum> existingSnapshot, CancellationToken cancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            return GetSnapshot<Album, IAlbum>(
                () => RestRequest.Get()
                        .WithUrl("users/{id}/recommendations/albums")
                        .AddUrlSegment("id", userId),
                aItem => aItem,
                existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<ITrack>> GetUserRecommendedTracks(CancellationToken cancellationToken)
        {
            return GetUserRecommendedTracks(null, cancellationToken);
        }

        public Task<ISnapshot<ITrack>> GetUserRecommendedTracks(ISnapshot<ITrack> existingSnapshot, CancellationToken cancellationToken)
        {
            return GetUserRecommendedTracks(UserId, existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<ITrack>> GetUserRecommendedTracks(string userId, ISnapshot<ITrack> existingSnapshot, CancellationToken cancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            return GetSnapshot<Track, ITrack>(
                () => RestRequest.Get()
                        .WithUrl("users/{id}/recommendations/tracks")
                        .AddUrlSegment("id", userId),
                aItem => aItem,
                existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> GetUserRecommendedArtists(CancellationToken cancellationToken)
        {
            return GetUserRecommendedArtists(null, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> GetUserRecommendedArtists(ISnapshot<IArtist> existingSnapshot, CancellationToken cancellationToken)
        {
            return GetUserRecommendedArtists(UserId, existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> GetUserRecommendedArtists(string userId, ISnapshot<IArtist> existingSnapshot, CancellationToken cancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            return GetSnapshot<Artist, IArtist>(
                () => RestRequest.Get()
                        .WithUrl("users/{id}/recommendations/artists")
                        .AddUrlSegment("id", userId),
                aItem => aItem,
                existingSnapshot, cancellationToken);
        }

        /// <summary>
        /// Each implementer of IMediaQueryResult that this function creates is a snapshot of some resource
        /// in TIDAL.  They must remain valid across reads and client requests and must always deliver the 
        /// same range of data each time the content is requested.  If they are not, then the media artwork
        /// endpoint will deliver non-sensical results to clients.
        /// 
        /// With this in mind there must never be more than one instance of IMediaQueryResult for a given query
        /// at any point in time, hence why top-level snapshot creation is only allowed in functions which return
        /// ISnapshot<T> where T is inherited from IMediaItem.
        /// 
        /// It is permissible to create temporary IMediaQueryResult implementations in internal functions as a
        /// means of bridging from one collection to another, for example when querying the favourites API for
        /// all favourited Albums the favourites collection is transient and read from already fetched content in
        /// the Favourites API.  Likewise, if a favourited playlist's tracks are queried, they are copied from
        /// a temporary cache in the playlist of tracks, which is in turn created from the favourites snapshot.
        /// In this case as the snapshot is transient there is no need for the same 'coherence' guarantees that
        /// hold for top level snapshots.
        /// </summary>
        private Task<ISnapshot<TDest>> GetSnapshot<TSource, TDest>(Func<IRestRequest> aRequestFn, Func<TSource, TDest> aCastFn, ISnapshot<TDest> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            // The first page always asks for aFixedCount items from offset 0, whatever the caller
            // reads first; this page then serves the shortcut in the read delegate.
            var request = aRequestFn()
                .AddQueryString("limit", aFixedCount)
                .AddQueryString("offset", 0);

            // NotOnCanceled still lets this continuation run for a faulted request, which is how
            // the not-found case below is turned into an empty list.
            return ExecuteRequest<DeserializableFragment<TSource>>(request, aCancellationToken)
                .ContinueWith(aTask => {
                    DeserializableFragment<TSource> searchResult = null;
                    if (aTask.IsFaulted)
                    {
                        // GetBaseException looks through the AggregateException wrapping to the
                        // innermost error, so a NotFoundError raised anywhere in that chain is
                        // treated as "no items".
                        if (aTask.Exception.GetBaseException() is NotFoundError)
                        {
                            // show an empty list
                            searchResult = new DeserializableFragment<TSource>
                            {
                                Total = 0,
                                Items = new List<TSource>(),
                                Limit = 0,
                                Offset = 0
                            };
                        }
                        else
                        {
                            // Any other failure is rethrown from its first inner exception with
                            // its original stack trace kept. The returned task then faults with
                            // that exception rather than with a nested AggregateException.
                            ExceptionDispatchInfo.Capture(aTask.Exception.InnerException).Throw();
                        }
                    }
                    else
                    {
                        // On success the first page is kept in the closure and reused by every
                        // read the snapshot serves from it.
                        searchResult = aTask.Result.Data;
                    }

                    // The snapshot's total comes from the first response. Each later read calls
                    // this delegate with an index, a count, its own token and callbacks for data
                    // and errors.
                    return (ISnapshot<TDest>) new Snapshot<TSource, TDest>(searchResult.Total, (aIndex, aCount, aClientCancellationToken, aCallback, aErrorCallback, aModifiedCallback) =>
                    {
                        // Example: a read of index 0 and count 20 is answered from the cached page
                        // with no new request. A read of index 0 and count 120, or of index 10 and
                        // count 5, goes to Read.
                        if (aIndex == 0 && aCount <= aFixedCount)
                        {
                            // the initial query matches this request size, return it
                            var results = searchResult.Items.Select(aCastFn);
                            // Take trims to the requested count. If the cached page holds fewer
                            // items, the fragment simply holds fewer.
                            aCallback(new Fragment<TDest>(aIndex, results.Take((int) aCount)));
                        }
                        else
                        {
                            // go fetch the data
                            Read(aRequestFn, aIndex, aCount, aClientCancellationToken, aCallback, aErrorCallback, aCastFn);
                        }
                    });
                }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        /// <summary>
        /// Fetches a whole list in one request and wraps it. There is no paging and no not-found
        /// handling, so any failure faults the returned task through Result.
        /// </summary>
        private Task<ISnapshot<TDest>> GetListSnapshot<TSource, TDest>(Func<IRestRequest> aRequestFn, Func<TSource, TDest> aCastFn, CancellationToken aCancellationToken)
        {
            var request = aRequestFn();

            return ExecuteRequest<List<TSource>>(request, aCancellationToken)
                .ContinueWith(aTask => (ISnapshot<TDest>) new ListSnapshot<TSource, TDest>(aTask.Result.Data, aCastFn),
                    aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        /// <summary>
        /// Sends a typed request with a token that fires when either the caller's token or the
        /// client-wide source is cancelled. It returns the session's task itself; the bookkeeping
        /// below runs in a separate continuation attached to that task.
        /// </summary>
        private Task<IRestResponse<T>> ExecuteRequest<T>(IRestRequest request, CancellationToken aCancellationToken) where T : new()
        {
            // A fresh linked source per request lets one request be cancelled by its caller
            // without touching the others, while Dispose still reaches all of them.
            var tokenSource = CreateLinkedSourceForRequest(aCancellationToken);

            var executeRequest = iTidalSession.Execute<T>(request, tokenSource.Token);

            // Attached with no options, so it runs whether the request succeeds, fails or is
            // cancelled, and the linked source is always disposed.
            executeRequest.ContinueWith(t =>
            {
                // record each track's index within the whole collection
                var dataAsTracks = t.Status == TaskStatus.RanToCompletion ? (object) t.Result.Data as DeserializableFragment<Track> : null;
                if (dataAsTracks != null)
                {
                    for (var i = 0; i < dataAsTracks.Items.Count; i++)
                    {
                        // Each track's index within the full collection is the page offset plus
                        // its position in the page. For example, offset 100 and page position 3
                        // give OriginalIndex 103.
                        dataAsTracks.Items[i].OriginalIndex = dataAsTracks.Offset + (uint) i;
                    }
                }

                // Disposed only after the request finishes, because the session may still be
                // watching its token until then.
                tokenSource.Dispose();
            });

            return executeRequest;
        }

        /// <summary>
        /// Untyped form for requests whose body is not read, such as the playlist and favourite
        /// edits. It only links and later disposes the token.
        /// </summary>
        private Task<IRestResponse> ExecuteRequest(IRestRequest request, CancellationToken aCancellationToken)
        {
            var tokenSource = CreateLinkedSourceForRequest(aCancellationToken);

            var executeRequest = iTidalSession.Execute(request, tokenSource.Token);

            // Disposes the linked source after any outcome.
            executeRequest.ContinueWith(_ => { tokenSource.Dispose(); });

            return executeRequest;
        }

        /// <summary>
        /// Fetches a range that the cached first page cannot answer. It issues every page request
        /// at once and then delivers exactly one callback, either data or error, unless the read's
        /// token was cancelled.
        /// </summary>
        private void Read<TSource, TDest>(Func<IRestRequest> aRequestFn, uint aIndex, uint aCount, CancellationToken aCancellationToken, Action<IFragment<TDest>> aCallback, Action<Exception> aErrorCallback, Func<TSource, TDest> aCastFn)
        {
            var requestTasks = new List<Task<IRestResponse<DeserializableFragment<TSource>>>>();

            // Separate from aFixedCount, which sizes only the initial page.
            var maxChunkSize = (uint)50; // pages are 50 items in size

            var remainingCount = aCount;
            var offset = aIndex;

            // Splits the range into requests of at most 50. For example, index 60 and count 120
            // give pages at offsets 60, 110 and 160 with limits 50, 50 and 20. A count of zero
            // sends no request.
            while (remainingCount > 0)
            {
                var chunkCount = Math.Min(remainingCount, maxChunkSize);

                var request = aRequestFn()
                    .AddQueryString("limit", chunkCount)
                    .AddQueryString("offset", offset);

                // The read's own token is linked with the client-wide one inside ExecuteRequest,
                // so disposing the client also stops these page requests.
                requestTasks.Add(ExecuteRequest<DeserializableFragment<TSource>>(request, aCancellationToken));

                remainingCount -= chunkCount;
                offset += chunkCount;
            }

            // Waits for every page, including failed and cancelled ones, before deciding what to
            // report. An empty task array is not accepted by ContinueWhenAll.
            Task.Factory.ContinueWhenAll(requestTasks.ToArray(), tasks => {
                // A cancelled read reports nothing; neither the data callback nor the error
                // callback is called.
                if (!aCancellationToken.IsCancellationRequested)
                {
                    // Failure takes precedence over cancellation: if any page failed, the error is
                    // reported even when other pages were cancelled.
                    var faultedTasks = tasks.Where(t => t.IsFaulted);

                    if (faultedTasks.Any())
                    {
                        foreach (var task in faultedTasks)
                        {
                            // Marks each failed page's exceptions as handled, so the exceptions
                            // not reported below do not later surface as unobserved task
                            // exceptions.
                            task.Exception.Handle(e => true);
                        }
                        // Only the first failed page's first inner exception reaches the caller.
                        aErrorCallback(faultedTasks.First().Exception.InnerException);
                        return;
                    }

                    // Pages cancelled through the client-wide source, with the read's own token
                    // still live, end the read silently.
                    if (tasks.Any(t => t.IsCanceled))
                    {
                        return;
                    }

                    // Capacity is sized for full pages; short last pages just leave spare room.
                    var collatedResults = new List<TDest>(tasks.Length * (int)maxChunkSize);
                    foreach (var task in tasks)
                    {
                        // Pages are joined in the order they were requested, which is ascending
                        // offset, so the collated list keeps collection order.
                        var itemsInPage = task.Result.Data.Items;
                        foreach (var sourceItem in itemsInPage)
                        {
                            var res = aCastFn(sourceItem);
                            collatedResults.Add(res);
                        }
                    }

                    IEnumerable<TDest> results;
                    // When more items came back than the count asked for, aIndex items are skipped
                    // before taking aCount. Otherwise the list is only trimmed to aCount. For
                    // example, three pages of 50, 50 and 20 for count 120 give 120 items, and all
                    // 120 are kept.
                    if (collatedResults.Count > aCount)
                    {
                        results = collatedResults.Skip((int) aIndex).Take((int) aCount);
                    }
                    else
                    {
                        results = collatedResults.Take((int) aCount);
                    }

                    // The fragment is labelled with the requested start index, whatever number of
                    // items it actually holds.
                    aCallback(new Fragment<TDest>(aIndex, results));
                }
            });
        }

        /// <summary>
        /// Links the caller's token with the client-wide token, so either one can cancel a single
        /// request.
        /// </summary>
        private CancellationTokenSource CreateLinkedSourceForRequest(CancellationToken providedToken)
        {
            // Once Dispose has run, the client source is cancelled and disposed, and reading its
            // Token would throw. Its IsCancellationRequested still reports true, so a fresh
            // pre-cancelled token is used instead, and any request made after Dispose starts out
            // cancelled.
            return CancellationTokenSource.CreateLinkedTokenSource(iCancellationTokenSource.IsCancellationRequested ? new CancellationToken(true) : iCancellationTokenSource.Token, providedToken);
        }

        /// <summary>
        /// Standard dispose pattern: the work is in the virtual overload, and finalization is
        /// suppressed because cleanup is already done.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path does anything; there is no unmanaged state to release from a
        /// finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cancel must come before Dispose, because a disposed source can no longer be
                // cancelled. Cancelling first stops every linked in-flight request.
                iCancellationTokenSource.Cancel();
                iCancellationTokenSource.Dispose();
                // The session is disposed last, after its requests have been told to stop, since
                // this client owns it.
                iTidalSession.Dispose();
            }
        }
    }
}
