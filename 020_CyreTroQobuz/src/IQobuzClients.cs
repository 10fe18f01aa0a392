/*
 * Declares the public contract of each client the factory hands out. Every interface extends
 * IQobuzClient, which supplies the IsAuthenticated flag that other code reads through these
 * interfaces. Lists come back as an ISnapshot of the item interface, single items as the item
 * itself, and edits as a bool success flag. Each call takes a CancellationToken. In the playlist
 * client the token comes before the optional arguments, so those can keep their defaults.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Qobuz
{
    public interface IQobuzAlbumClient : IQobuzClient
    {
        /// <summary>
        /// Featured lists are picked by a slug string, while searches take free-text queries.
        /// </summary>
        Task<ISnapshot<IAlbum>> GetFeaturedAlbums(string slug, CancellationToken cancellationToken);
        Task<IAlbum> GetAlbum(string albumId, CancellationToken cancellationToken);
        Task<ISnapshot<ITrack>> GetAlbumTracks(string albumId, CancellationToken cancellationToken);
        Task<ISnapshot<IAlbum>> SearchAlbums(string query, CancellationToken cancellationToken);
    }

    public interface IQobuzArtistClient : IQobuzClient
    {
        /// <summary>
        /// GetArtist takes the id as a string, but every other artist call takes it as a uint, so a
        /// caller holding one form must convert it for the other.
        /// </summary>
        Task<IArtist> GetArtist(string artistId, CancellationToken cancellationToken);
        Task<ISnapshot<ITrack>> GetArtistTopTracks(uint artistId, CancellationToken cancellationToken);
        Task<ISnapshot<IAlbum>> GetArtistLastRelease(uint artistId, CancellationToken cancellationToken);
        Task<ISnapshot<IAlbum>> GetArtistAlbums(uint artistId, CancellationToken cancellationToken);
        Task<ISnapshot<ITrack>> GetTracksAppearsOn(uint artistId, CancellationToken cancellationToken);
        Task<ISnapshot<IArtist>> GetSimiliarArtists(uint artistId, CancellationToken cancellationToken);
        Task<ISnapshot<IArtist>> SearchArtists(string query, CancellationToken cancellationToken);
    }

    /// <summary>
    /// The user's favourites: albums, artists and tracks are favourited by type ("album", "artist", "track"),
    /// playlists by subscribing to them.
    /// </summary>
    public interface IQobuzFavouriteClient : IQobuzClient
    {
        Task<ISnapshot<IAlbum>> GetUserFavouriteAlbums(CancellationToken cancellationToken);
        Task<ISnapshot<IArtist>> GetUserFavouriteArtists(CancellationToken cancellationToken);
        Task<ISnapshot<IPlaylist>> GetUserFavouritePlaylists(CancellationToken cancellationToken);
        Task<ISnapshot<ITrack>> GetUserFavouriteTracks(CancellationToken cancellationToken);
        Task<IFavouritesSummary> GetUserFavouriteIds(CancellationToken cancellationToken);
        /// <summary>
        /// Edits of favourites answer with the service's success flag. A false result means the
        /// request completed without success.
        /// </summary>
        Task<bool> AddFavourite(string type, string id, CancellationToken cancellationToken);
        Task<bool> RemoveFavourite(string type, string id, CancellationToken cancellationToken);
        Task<bool> SubscribePlaylist(string playlistId, bool subscribe, CancellationToken cancellationToken);
    }

    public interface IQobuzMostPopularClient : IQobuzClient
    {
        /// <summary>
        /// Results are typed only as IItem rather than as one specific kind of item.
        /// </summary>
        Task<ISnapshot<IItem>> SearchMostPopular(string query, CancellationToken cancellationToken);
    }

    public interface IQobuzPlaylistClient : IQobuzClient
    {
        Task<ISnapshot<IPlaylist>> GetUserPlaylists(CancellationToken cancellationToken);
        /// <summary>
        /// Playlists are read by a string id but deleted and edited by a uint id.
        /// </summary>
        Task<ISnapshot<ITrack>> GetPlaylistTracks(string playlistId, CancellationToken cancellationToken);
        Task<ISnapshot<IPlaylist>> SearchPlaylists(string query, CancellationToken cancellationToken);
        Task<ISnapshot<IPlaylist>> GetFeaturedPlaylists(string slug, CancellationToken cancellationToken);
        /// <summary>
        /// description and trackIDs are optional and default to null.
        /// </summary>
        Task<IPlaylist> CreatePlaylist(string playlistName, CancellationToken cancellationToken, string description = null, IReadOnlyList<string> trackIDs = null);
        Task<bool> DeletePlaylist(uint playlistId, CancellationToken cancellationToken);
        Task<bool> AddTracksToPlaylist(uint playlistId, IReadOnlyList<string> trackIds, CancellationToken cancellationToken);
        Task<bool> RemoveTracksFromPlaylist(uint playlistId, IReadOnlyList<string> trackIds, CancellationToken cancellationToken);
        Task<bool> MoveTracksWithinPlaylist(uint playlistId, IReadOnlyList<string> trackIds, uint insertAfter, CancellationToken cancellationToken);
        /// <summary>
        /// name and description both default to null, so a caller may pass either one alone.
        /// </summary>
        Task<bool> UpdatePlaylistMetadata(uint playlistId, CancellationToken cancellationToken, string name = null, string description = null);
    }

    public interface IQobuzPurchaseClient : IQobuzClient
    {
        Task<ISnapshot<IAlbum>> GetPurchasedAlbums(CancellationToken cancellationToken);
        Task<ISnapshot<ITrack>> GetPurchasedTracks(CancellationToken cancellationToken);
    }

    public interface IQobuzTrackClient : IQobuzClient
    {
        Task<ISnapshot<ITrack>> SearchTracks(string query, CancellationToken cancellationToken);
    }
}
