/*
 * Builds the artist requests and turns each response into a snapshot: GetArtist returns the single
 * artist, and the list calls go through GetSnapshot with a request factory and a selector that
 * picks the list out of the response. Responses that hold their list in another shape, the top
 * tracks and the latest release, are turned by Page into one page whose total is its item count.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Qobuz.Client
{
    /// <summary>
    /// An artist, the lists on its page (top tracks, latest release, albums, appearances, similar artists) and
    /// artist search. None needs a signed-in user.
    /// </summary>
    internal class QobuzArtistClient : QobuzClient, IQobuzArtistClient
    {
        public QobuzArtistClient(QobuzSession aQobuzSession)
            : base(aQobuzSession)
        {
        }

        public Task<IArtist> GetArtist(string artistId, CancellationToken cancellationToken)
        {
            // If the request task is cancelled, the continuation is cancelled too; a failed
            // request rethrows through t.Result.
            return ExecuteRequest<Artist>(requestFactory.GetArtist(artistId), cancellationToken).ContinueWith<IArtist>(t => t.Result.Data,
                cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        /// <summary>
        /// The top tracks come as pages of several playlists, read as one list.
        /// </summary>
        public Task<ISnapshot<ITrack>> GetArtistTopTracks(uint artistId, CancellationToken cancellationToken)
        {
            // Playlists without a track page are skipped and the tracks of the rest are joined in
            // order, e.g. playlists of 3 and 2 tracks give one page of 5 with a total of 5.
            return GetSnapshot<ArtistTopTracksResponse, Track, ITrack>(() => requestFactory.GetArtistTopTracks(artistId),
                r => Page(r.Playlists?.Where(p => p.Tracks?.Items != null).SelectMany(p => p.Tracks.Items)), cancellationToken);
        }

        public Task<ISnapshot<IAlbum>> GetArtistLastRelease(uint artistId, CancellationToken cancellationToken)
        {
            // A response with no latest release gives an empty page with a total of 0.
            return GetSnapshot<ArtistLatestReleaseResponse, IAlbum, IAlbum>(() => requestFactory.GetArtistAlbumsWithLastRelease(artistId),
                r => Page(r.LatestRelease == null ? null : new[] { r.LatestRelease }), cancellationToken);
        }

        public Task<ISnapshot<IAlbum>> GetArtistAlbums(uint artistId, CancellationToken cancellationToken)
        {
            return GetSnapshot<ArtistAlbumsResponse, Album, IAlbum>(() => requestFactory.GetArtistAlbums(artistId), r => r.Albums, cancellationToken);
        }

        public Task<ISnapshot<ITrack>> GetTracksAppearsOn(uint artistId, CancellationToken cancellationToken)
        {
            return GetSnapshot<ArtistTracksAppearsOnResponse, Track, ITrack>(() => requestFactory.GetTracksArtistAppearsOn(artistId), r => r.TracksAppearsOn, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> GetSimiliarArtists(uint artistId, CancellationToken cancellationToken)
        {
            return GetSnapshot<SimilarArtistsResponse, Artist, IArtist>(() => requestFactory.GetSimilarArtists(artistId), r => r.Artists, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> SearchArtists(string query, CancellationToken cancellationToken)
        {
            // Search is built here rather than by the request factory: a GET on catalog/search
            // with the query, limited to artists.
            return GetSnapshot<SearchResult, Artist, IArtist>(() => RestRequest.Get()
                .WithUrl("catalog/search")
                .AddQueryString("query", query)
                .AddQueryString("type", "artists"),
                aSearchResult => aSearchResult.Artists, cancellationToken);
        }

        /// <summary>
        /// A whole list as a single page.
        /// </summary>
        private static DeserializableFragment<T> Page<T>(IEnumerable<T> aItems)
        {
            // A null list becomes an empty page, so Total is 0 rather than the page being null.
            var items = aItems?.ToList() ?? new List<T>();
            return new DeserializableFragment<T> { Items = items, Total = (uint)items.Count };
        }
    }
}
