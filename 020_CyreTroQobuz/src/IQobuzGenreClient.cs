/*
 * Genre browsing: one call lists the browse genres, and each other call returns a snapshot of
 * albums, artists or playlists for a genre ID string. Every method is asynchronous and takes a
 * cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Qobuz
{
	public interface IQobuzGenreClient : IQobuzClient
	{
		Task<ISnapshot<IGenre>> GetBrowseGenres(CancellationToken token);
		Task<ISnapshot<IAlbum>> GetNewReleasesByGenre(string genreId, CancellationToken cancellationToken);
		Task<ISnapshot<IAlbum>> GetTopAlbumsByGenre(string genreId, CancellationToken cancellationToken);
		Task<ISnapshot<IAlbum>> GetPressAwardsByGenre(string genreId, CancellationToken cancellationToken);
		Task<ISnapshot<IArtist>> GetArtistsByGenre(string genreId, CancellationToken cancellationToken);
		Task<ISnapshot<IPlaylist>> GetPlaylistsByGenre(string genreId, CancellationToken cancellationToken);
	}
}
