/*
 * Declares the asynchronous contract for the Tidal music service. It covers reading catalogue
 * items, browsing, searching, and reading a user's favourites, playlists, mixes and
 * recommendations, as well as changing favourites and playlists. Every member except the two
 * properties returns a Task and takes a CancellationToken last. Lists come back as ISnapshot<T>,
 * and most list methods have a twin that also takes an existing ISnapshot<T> of the same type.
 * Changes return Task<bool>, while reads return the item, a snapshot or a summary object. Albums,
 * artists and tracks are keyed by uint ids, but playlists use string uuids and mixes use string
 * ids.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Tidal
{
    /// <summary>
    /// Members come in overload families that differ only by an added existing snapshot or userId
    /// argument, so a change to one member's meaning needs the same change across its family.
    /// </summary>
    public interface ITidalClient
    {
        /// <summary>
        /// Read synchronously, unlike every other member, so it can be checked without awaiting
        /// anything.
        /// </summary>
        bool IsAuthenticated { get; }

        /// <summary>
        /// A string, the same type as the userId parameter of the user-specific overloads, so its
        /// value can be passed to them directly.
        /// </summary>
        string UserId { get; }

        /// <summary>
        /// Track ids go in as strings although ITrack.Id is a uint, so callers must format each id.
        /// afterIndex is a signed int, unlike the uint indices of RemovePlaylistTracks and
        /// MovePlaylistItems, and the playlist ETag string is passed alongside the id.
        /// </summary>
        Task<bool> AddPlaylistTracks(string playlistId, string playlistETag, IReadOnlyList<string> trackids, int afterIndex, CancellationToken cancellationToken);

        /// <summary>
        /// Favourite changes come in pairs, one form without a userId and one naming the user.
        /// Albums, artists and tracks are keyed by uint, playlists by a string uuid.
        /// </summary>
        Task<bool> AddUserFavouriteAlbum(uint albumId, CancellationToken cancellationToken);

        Task<bool> AddUserFavouriteAlbum(string userId, uint albumId, CancellationToken cancellationToken);

        Task<bool> AddUserFavouriteArtist(uint artistId, CancellationToken cancellationToken);

        Task<bool> AddUserFavouriteArtist(string userId, uint artistId, CancellationToken cancellationToken);

        /// <summary>
        /// Playlist favourites take the string uuid rather than a numeric id, matching GetPlaylist
        /// and the playlist change methods.
        /// </summary>
        Task<bool> AddUserFavouritePlaylist(string playlistUuid, CancellationToken cancellationToken);

        Task<bool> AddUserFavouritePlaylist(string userId, string playlistUuid, CancellationToken cancellationToken);

        Task<bool> AddUserFavouriteTrack(uint trackId, CancellationToken cancellationToken);

        Task<bool> AddUserFavouriteTrack(string userId, uint trackId, CancellationToken cancellationToken);

        /// <summary>
        /// Each browse kind has four forms: an IBrowseRoot or a rootType and path string pair, each
        /// with or without an existing snapshot of the same element type.
        /// </summary>
        Task<ISnapshot<IAlbum>> BrowseAlbums(IBrowseRoot browseRoot, CancellationToken cancellationToken);

        Task<ISnapshot<IAlbum>> BrowseAlbums(IBrowseRoot browseRoot, ISnapshot<IAlbum> existingSnapshot, CancellationToken cancellationToken);

        /// <summary>
        /// The string form names the root by the rootType and path pair instead of passing an
        /// IBrowseRoot object.
        /// </summary>
        Task<ISnapshot<IAlbum>> BrowseAlbums(string rootType, string path, CancellationToken cancellationToken);

        Task<ISnapshot<IAlbum>> BrowseAlbums(string rootType, string path, ISnapshot<IAlbum> existingSnapshot, CancellationToken cancellationToken);

        Task<ISnapshot<IArtist>> BrowseArtists(IBrowseRoot browseRoot, CancellationToken cancellationToken);

        Task<ISnapshot<IArtist>> BrowseArtists(IBrowseRoot browseRoot, ISnapshot<IArtist> existingSnapshot, CancellationToken cancellationToken);

        Task<ISnapshot<IArtist>> BrowseArtists(string rootType, string path, CancellationToken cancellationToken);

        Task<ISnapshot<IArtist>> BrowseArtists(string rootType, string path, ISnapshot<IArtist> existingSnapshot, CancellationToken cancellationToken);

        Task<ISnapshot<IPlaylist>> BrowsePlaylists(IBrowseRoot browseRoot, CancellationToken cancellationToken);

        Task<ISnapshot<IPlaylist>> BrowsePlaylists(IBrowseRoot browseRoot, ISnapshot<IPlaylist> existingSnapshot, CancellationToken cancellationToken);

        Task<ISnapshot<IPlaylist>> BrowsePlaylists(string rootType, string path, CancellationToken cancellationToken);

        Task<ISnapshot<IPlaylist>> BrowsePlaylists(string rootType, string path, ISnapshot<IPlaylist> existingSnapshot, CancellationToken cancellationToken);

        Task<ISnapshot<ITrack>> BrowseTracks(IBrowseRoot browseRoot, CancellationToken cancellationToken);

        Task<ISnapshot<ITrack>> BrowseTracks(IBrowseRoot browseRoot, ISnapshot<ITrack> existingSnapshot, CancellationToken cancellationToken);

        Task<ISnapshot<ITrack>> BrowseTracks(string rootType, string path, CancellationToken cancellationToken);

        Task<ISnapshot<ITrack>> BrowseTracks(string rootType, string path, ISnapshot<ITrack> existingSnapshot, CancellationToken cancellationToken);

        /// <summary>
        /// Returns the created IPlaylist rather than a bool, so the result can be handed straight
        /// to the DeleteUserPlaylist overload that takes an IPlaylist.
        /// </summary>
        Task<IPlaylist> CreateUserPlaylist(string title, string description, CancellationToken cancellationToken);

        Task<bool> DeleteUserFavouriteAlbum(uint albumId, CancellationToken cancellationToken);

        Task<bool> DeleteUserFavouriteAlbum(string userId, uint albumId, CancellationToken cancellationToken);

        Task<bool> DeleteUserFavouriteArtist(uint artistId, CancellationToken cancellationToken);

        Task<bool> DeleteUserFavouriteArtist(string userId, uint artistId, CancellationToken cancellationToken);

        Task<bool> DeleteUserFavouritePlaylist(string playlistUuid, CancellationToken cancellationToken);

        Task<bool> DeleteUserFavouritePlaylist(string userId, string playlistUuid, CancellationToken cancellationToken);

        Task<bool> DeleteUserFavouriteTrack(uint trackId, CancellationToken cancellationToken);

        Task<bool> DeleteUserFavouriteTrack(string userId, uint trackId, CancellationToken cancellationToken);

        /// <summary>
        /// Two forms are offered: one takes the IPlaylist object, the other only its string uuid.
        /// </summary>
        Task<bool> DeleteUserPlaylist(IPlaylist playlist, CancellationToken cancellationToken);

        Task<bool> DeleteUserPlaylist(string uuid, CancellationToken cancellationToken);

        /// <summary>
        /// Takes the playlist ETag together with the new title and description. Its cancellation
        /// parameter is named token, unlike in the other members.
        /// </summary>
        Task<bool> UpdateUserPlaylist(string uuid, string playlistEtag, string title, string description, CancellationToken token);

        Task<IAlbum> GetAlbum(uint id, CancellationToken cancellationToken);

        /// <summary>
        /// Returns a plain IEnumerable rather than an ISnapshot, and has no existing-snapshot twin.
        /// </summary>
        Task<IEnumerable<IContributorEntry>> GetAlbumContributors(uint albumId, CancellationToken cancellationToken);

        Task<ISnapshot<ITrack>> GetAlbumTracks(uint albumId, CancellationToken cancellationToken);

        Task<ISnapshot<ITrack>> GetAlbumTracks(uint albumId, ISnapshot<ITrack> existingSnapshot, CancellationToken cancellationToken);

        Task<IArtist> GetArtist(uint id, CancellationToken cancellationToken);

        /// <summary>
        /// Both forms take an EAlbumTypeFilter in addition to the artist id.
        /// </summary>
        Task<ISnapshot<IAlbum>> GetArtistAlbums(uint artistId, EAlbumTypeFilter typeFilter, CancellationToken cancellationToken);

        Task<ISnapshot<IAlbum>> GetArtistAlbums(uint artistId, EAlbumTypeFilter typeFilter, ISnapshot<IAlbum> existingSnapshot, CancellationToken cancellationToken);

        /// <summary>
        /// Returns a single IArtistBiography, and includeImageLink is a flag chosen by the caller.
        /// </summary>
        Task<IArtistBiography> GetArtistBio(uint artistId, bool includeImageLink, CancellationToken cancellationToken);

        Task<ISnapshot<IArtist>> GetArtistFollowers(uint artistId, CancellationToken cancellationToken);

        Task<ISnapshot<IArtist>> GetArtistFollowers(uint artistId, ISnapshot<IArtist> existingSnapshot, CancellationToken cancellationToken);

        Task<ISnapshot<IArtist>> GetArtistInfluencers(uint artistId, CancellationToken cancellationToken);

        Task<ISnapshot<IArtist>> GetArtistInfluencers(uint artistId, ISnapshot<IArtist> existingSnapshot, CancellationToken cancellationToken);

        Task<ISnapshot<ITrack>> GetArtistsTopTracks(uint artistId, CancellationToken cancellationToken);

        Task<ISnapshot<ITrack>> GetArtistsTopTracks(uint artistId, ISnapshot<ITrack> existingSnapshot, CancellationToken cancellationToken);
       
        /// <summary>
        /// Yields IBrowseRoot items, the type the IBrowseRoot Browse overloads accept. The type
        /// string is the only input besides the token.
        /// </summary>
        Task<ISnapshot<IBrowseRoot>> GetBrowseRoots(string type, CancellationToken cancellationToken);

        /// <summary>
        /// Takes a string mix id, the same type as the ITrackMixes members, and has no
        /// existing-snapshot form.
        /// </summary>
        Task<ISnapshot<ITrack>> GetMixTracks(string mixId, CancellationToken aCancellationToken);

        Task<IPlaylist> GetPlaylist(string uuId, CancellationToken cancellationToken);

        /// <summary>
        /// Playlist tracks are addressed by the same string playlist id that the playlist change
        /// methods take.
        /// </summary>
        Task<ISnapshot<ITrack>> GetPlaylistTracks(string aPlaylistId, CancellationToken aCancellationToken);

        Task<ISnapshot<ITrack>> GetPlaylistTracks(string aPlaylistId, ISnapshot<ITrack> aExistingSnapshot, CancellationToken aCancellationToken);

        Task<ISnapshot<IArtist>> GetRelatedArtists(uint artistId, CancellationToken cancellationToken);

        Task<ISnapshot<IArtist>> GetRelatedArtists(uint artistId, ISnapshot<IArtist> existingSnapshot, CancellationToken cancellationToken);

        /// <summary>
        /// Spelled GetSimiliarArtists, so implementations and callers must match that spelling
        /// exactly.
        /// </summary>
        Task<ISnapshot<IArtist>> GetSimiliarArtists(uint artistId, CancellationToken cancellationToken);

        Task<ISnapshot<IArtist>> GetSimiliarArtists(uint artistId, ISnapshot<IArtist> existingSnapshot, CancellationToken cancellationToken);

        /// <summary>
        /// Returns the concrete Subscription type rather than an interface.
        /// </summary>
        Task<Subscription> GetSubscription(CancellationToken cancellationToken);

        Task<ISnapshot<ITrack>> GetTrackRadio(uint trackId, CancellationToken cancellationToken);

        Task<ISnapshot<ITrack>> GetTrackRadio(uint trackId, ISnapshot<ITrack> existingSnapshot, CancellationToken cancellationToken);

        /// <summary>
        /// User lists have three forms: no extra argument, an existing snapshot, or a userId with a
        /// snapshot. There is no userId-only form, so a caller naming a user must also supply the
        /// snapshot argument.
        /// </summary>
        Task<ISnapshot<IAlbum>> GetUserFavouriteAlbums(CancellationToken cancellationToken);

        Task<ISnapshot<IAlbum>> GetUserFavouriteAlbums(ISnapshot<IAlbum> existingSnapshot, CancellationToken cancellationToken);

        Task<ISnapshot<IAlbum>> GetUserFavouriteAlbums(string userId, ISnapshot<IAlbum> existingSnapshot, CancellationToken cancellationToken);

        Task<ISnapshot<IArtist>> GetUserFavouriteArtists(CancellationToken cancellationToken);

        Task<ISnapshot<IArtist>> GetUserFavouriteArtists(ISnapshot<IArtist> existingSnapshot, CancellationToken cancellationToken);

        Task<ISnapshot<IArtist>> GetUserFavouriteArtists(string userId, ISnapshot<IArtist> existingSnapshot, CancellationToken cancellationToken);

        Task<ISnapshot<IPlaylist>> GetUserFavouritePlaylists(CancellationToken cancellationToken);

        Task<ISnapshot<IPlaylist>> GetUserFavouritePlaylists(ISnapshot<IPlaylist> existingSnapshot, CancellationToken cancellationToken);

        Task<ISnapshot<IPlaylist>> GetUserFavouritePlaylists(string userId, ISnapshot<IPlaylist> existingSnapshot, CancellationToken cancellationToken);

        /// <summary>
        /// A single call that returns a FavouritesSummary instead of one snapshot per favourite
        /// kind.
        /// </summary>
        Task<FavouritesSummary> GetUserFavourites(CancellationToken cancellationToken);

        Task<ISnapshot<ITrack>> GetUserFavouriteTracks(CancellationToken cancellationToken);

        Task<ISnapshot<ITrack>> GetUserFavouriteTracks(ISnapshot<ITrack> existingSnapshot, CancellationToken cancellationToken);

        Task<ISnapshot<ITrack>> GetUserFavouriteTracks(string userId, ISnapshot<ITrack> existingSnapshot, CancellationToken cancellationToken);

        /// <summary>
        /// Has only this one form, with no existing-snapshot overload.
        /// </summary>
        Task<ISnapshot<IMix>> GetUserMixes(CancellationToken aCancellationToken);

        Task<ISnapshot<IPlaylist>> GetUserPlaylists(CancellationToken cancellationToken);

        Task<ISnapshot<IPlaylist>> GetUserPlaylists(ISnapshot<IPlaylist> existingSnapshot, CancellationToken cancellationToken);

        Task<ISnapshot<IPlaylist>> GetUserPlaylists(string userId, ISnapshot<IPlaylist> existingSnapshot, CancellationToken cancellationToken);

        Task<ISnapshot<IAlbum>> GetUserRecommendedAlbums(CancellationToken cancellationToken);

        Task<ISnapshot<IAlbum>> GetUserRecommendedAlbums(ISnapshot<IAlbum> existingSnapshot, CancellationToken cancellationToken);

        Task<ISnapshot<IAlbum>> GetUserRecommendedAlbums(string userId, ISnapshot<IAlbum> existingSnapshot, CancellationToken cancellationToken);

        Task<ISnapshot<IArtist>> GetUserRecommendedArtists(CancellationToken cancellationToken);

        Task<ISnapshot<IArtist>> GetUserRecommendedArtists(ISnapshot<IArtist> existingSnapshot, CancellationToken cancellationToken);
        
        Task<ISnapshot<IArtist>> GetUserRecommendedArtists(string userId, ISnapshot<IArtist> existingSnapshot, CancellationToken cancellationToken);

        Task<ISnapshot<ITrack>> GetUserRecommendedTracks(CancellationToken cancellationToken);

        Task<ISnapshot<ITrack>> GetUserRecommendedTracks(ISnapshot<ITrack> existingSnapshot, CancellationToken cancellationToken);

        Task<ISnapshot<ITrack>> GetUserRecommendedTracks(string userId, ISnapshot<ITrack> existingSnapshot, CancellationToken cancellationToken);

        /// <summary>
        /// Removes tracks by position, using a uint start index and a uint count, and carries the
        /// playlist ETag like the other playlist changes.
        /// </summary>
        Task<bool> RemovePlaylistTracks(string playlistId, string playlistEtag, uint startingIndex, uint count, CancellationToken cancellationToken);

        /// <summary>
        /// Moves items by uint positions from fromIndex to toIndex, and also carries the playlist
        /// ETag.
        /// </summary>
        Task<bool> MovePlaylistItems(string playlistId, string playlistEtag, uint fromIndex, uint toIndex, CancellationToken cancellationToken);

        /// <summary>
        /// Each search kind takes the query string, with or without an existing snapshot of the
        /// matching type.
        /// </summary>
        Task<ISnapshot<IAlbum>> SearchAlbums(string query, CancellationToken cancellationToken);

        Task<ISnapshot<IAlbum>> SearchAlbums(string query, ISnapshot<IAlbum> existingSnapshot, CancellationToken cancellationToken);

        Task<ISnapshot<IArtist>> SearchArtists(string query, CancellationToken cancellationToken);

        Task<ISnapshot<IArtist>> SearchArtists(string query, ISnapshot<IArtist> existingSnapshot, CancellationToken cancellationToken);

        Task<ISnapshot<IPlaylist>> SearchPlaylists(string query, CancellationToken cancellationToken);

        Task<ISnapshot<IPlaylist>> SearchPlaylists(string query, ISnapshot<IPlaylist> existingSnapshot, CancellationToken cancellationToken);

        Task<ISnapshot<ITrack>> SearchTracks(string query, CancellationToken cancellationToken);

        Task<ISnapshot<ITrack>> SearchTracks(string query, ISnapshot<ITrack> existingSnapshot, CancellationToken cancellationToken);
    }
}
