/*
 * Reads the genre list and, for a given genre id, five featured lists. Each goes through the base
 * class's GetSnapshot with a request builder and a selector for the list in the response. Unlike
 * the favourite client, no method here checks authentication before sending.
 */
using System.Threading;
using System.Threading.Tasks;

using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Qobuz.Client
{
    /// <summary>
    /// The genres and, for one genre, its new releases, top albums, press awards, artists and playlists.
    /// </summary>
    internal class QobuzGenreClient : QobuzClient, IQobuzGenreClient
    {
        public QobuzGenreClient(QobuzSession aQobuzSession)
            : base(aQobuzSession)
        {
        }

        public Task<ISnapshot<IGenre>> GetBrowseGenres(CancellationToken token)
        {
            // The genre list takes no argument, so the method group itself serves as the request
            // builder.
            return GetSnapshot<GenreResponse, Genre, IGenre>(requestFactory.GetGenres, r => r.Genres, token);
        }

        public Task<ISnapshot<IAlbum>> GetNewReleasesByGenre(string genreId, CancellationToken cancellationToken)
        {
            // The lambda captures genreId, so the request is built only when GetSnapshot calls it.
            // New releases, top albums and press awards all parse as FeaturedAlbumsResponse and
            // differ only in the request.
            return GetSnapshot<FeaturedAlbumsResponse, Album, IAlbum>(() => requestFactory.GetNewReleasesByGenre(genreId), r => r.Albums, cancellationToken);
        }

        public Task<ISnapshot<IAlbum>> GetTopAlbumsByGenre(string genreId, CancellationToken cancellationToken)
        {
            return GetSnapshot<FeaturedAlbumsResponse, Album, IAlbum>(() => requestFactory.GetTopAlbumsByGenre(genreId), r => r.Albums, cancellationToken);
        }

        public Task<ISnapshot<IAlbum>> GetPressAwardsByGenre(string genreId, CancellationToken cancellationToken)
        {
            return GetSnapshot<FeaturedAlbumsResponse, Album, IAlbum>(() => requestFactory.GetPressAwardsByGenre(genreId), r => r.Albums, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> GetArtistsByGenre(string genreId, CancellationToken cancellationToken)
        {
            // Artists and playlists use their own featured response types and selectors.
            return GetSnapshot<FeaturedArtistsResponse, Artist, IArtist>(() => requestFactory.GetFeaturedArtistsByGenre(genreId), r => r.Artists, cancellationToken);
        }

        public Task<ISnapshot<IPlaylist>> GetPlaylistsByGenre(string genreId, CancellationToken cancellationToken)
        {
            return GetSnapshot<FeaturedPlaylistsResponse, Playlist, IPlaylist>(() => requestFactory.GetFeaturedPlaylistsByGenre(genreId), r => r.Playlists, cancellationToken);
        }
    }
}
