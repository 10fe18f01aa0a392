/*
 * Declares the shapes Json.NET decodes API replies into, each pairing an owner or id with one or
 * more DeserializableFragment pages of concrete Album, Track, Artist, Playlist, Genre or
 * RecordLabel items. The client classes pass these as the response type to GetSnapshot and select
 * a fragment from them. Keys are mapped explicitly with JsonProperty except in SearchResult and
 * Session.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

using CyreTro.Os.App;

namespace CyreTro.Qobuz
{
    internal class AlbumTracklistResponse
    {
        /// <summary>
        /// This reply keys its id as qobuz_id rather than the id used by the other responses.
        /// </summary>
        [JsonProperty(PropertyName = "qobuz_id")]
        public UInt64 Id { get; set; }

        [JsonProperty(PropertyName = "tracks")]
        public DeserializableFragment<Track> Tracks { get; set; }
    }

    internal class ArtistTopTracksResponse
    {
        [JsonProperty(PropertyName = "id")]
        public UInt64 Id { get; set; }

        /// <summary>
        /// Top tracks arrive grouped: a list of playlists, each holding its own page of tracks, so
        /// callers must walk every playlist to collect all tracks.
        /// </summary>
        [JsonProperty(PropertyName = "playlists")]
        public List<TopTracksResponsePlaylistItem> Playlists { get; set; }

        internal class TopTracksResponsePlaylistItem
        {
            /// <summary>
            /// A public field rather than a property; Json.NET binds public fields too.
            /// </summary>
            [JsonProperty(PropertyName = "tracks")]
            public DeserializableFragment<Track> Tracks;
        }
    }

    internal class ArtistTracksAppearsOnResponse
    {
        [JsonProperty(PropertyName = "id")]
        public UInt64 Id { get; set; }

        [JsonProperty(PropertyName = "tracks_appears_on")]
        public DeserializableFragment<Track> TracksAppearsOn { get; set; }
    }

    internal class ArtistAlbumsResponse
    {
        [JsonProperty(PropertyName = "id")]
        public UInt64 Id { get; set; }

        [JsonProperty(PropertyName = "albums")]
        public DeserializableFragment<Album> Albums { get; set; }
    }

    internal class ArtistLatestReleaseResponse
    {
        [JsonProperty(PropertyName = "id")]
        public UInt64 Id { get; set; }

        [JsonProperty(PropertyName = "album_last_release")]
        [JsonConverter(typeof(ConcreteTypeJsonConverter<Album>))]
        public IAlbum LatestRelease { get; set; }
    }

    internal class MostPopularResponse
    {
        /// <summary>
        /// Holds only the wrapper; MostPopular carries the item list that the most-popular client
        /// turns into a page.
        /// </summary>
        [JsonProperty("most_popular")]
        public MostPopular MostPopular { get; set; }
    }

    internal class FavouriteAlbumsResponse
    {
        /// <summary>
        /// The favourites, purchased and user-playlist replies all pair the owning user with one
        /// page of items.
        /// </summary>
        [JsonProperty(PropertyName = "user")]
        public User User { get; set; }

        [JsonProperty(PropertyName = "albums")]
        public DeserializableFragment<Album> Albums { get; set; }
    }

    internal class FavouriteArtistsResponse
    {
        [JsonProperty(PropertyName = "user")]
        public User User { get; set; }

        [JsonProperty(PropertyName = "artists")]
        public DeserializableFragment<Artist> Artists { get; set; }
    }

    internal class FavouritePlaylistsResponse
    {
        [JsonProperty(PropertyName = "user")]
        public User User { get; set; }

        [JsonProperty(PropertyName = "playlists")]
        public DeserializableFragment<Playlist> Playlists { get; set; }
    }

    internal class FavouriteTracksResponse
    {
        [JsonProperty(PropertyName = "user")]
        public User User { get; set; }

        [JsonProperty(PropertyName = "tracks")]
        public DeserializableFragment<Track> Tracks { get; set; }
    }

    internal class FeaturedAlbumsResponse
    {
        [JsonProperty(PropertyName = "albums")]
        public DeserializableFragment<Album> Albums { get; set; }
    }

    internal class FeaturedPlaylistsResponse
    {
        [JsonProperty(PropertyName = "playlists")]
        public DeserializableFragment<Playlist> Playlists { get; set; }
    }

    internal class FeaturedArtistsResponse
    {
        [JsonProperty(PropertyName = "artists")]
        public DeserializableFragment<Artist> Artists { get; set; }
    }

    internal class GenreResponse
    {
        [JsonProperty(PropertyName = "genres")]
        public DeserializableFragment<Genre> Genres { get; set; }
    }

    internal class PlaylistTracklistResponse
    {
        [JsonProperty(PropertyName = "id")]
        public UInt64 Id { get; set; }

        [JsonProperty(PropertyName = "tracks")]
        public DeserializableFragment<Track> Tracks { get; set; }
    }

    internal class PurchasedAlbumsResponse
    {
        [JsonProperty(PropertyName = "user")]
        public User User { get; set; }

        [JsonProperty(PropertyName = "albums")]
        public DeserializableFragment<Album> Albums { get; set; }
    }

    internal class PurchasedTracksResponse
    {
        [JsonProperty(PropertyName = "user")]
        public User User { get; set; }

        [JsonProperty(PropertyName = "tracks")]
        public DeserializableFragment<Track> Tracks { get; set; }
    }

    internal class RecordLabelResponse
    {
        [JsonProperty(PropertyName = "labels")]
        public DeserializableFragment<RecordLabel> RecordLabels { get; set; }
    }

    internal class SimilarArtistsResponse
    {
        [JsonProperty(PropertyName = "artists")]
        public DeserializableFragment<Artist> Artists { get; set; }
    }

    /// <summary>
    /// No JsonProperty attributes here, so Json.NET matches keys to property names
    /// case-insensitively; for example "albums" fills Albums. Any kind absent from a reply leaves
    /// its fragment null.
    /// </summary>
    internal class SearchResult
    {
        public DeserializableFragment<Album> Albums { get; set; }
        public DeserializableFragment<Artist> Artists { get; set; }
        public DeserializableFragment<Track> Tracks { get; set; }
        public DeserializableFragment<Playlist> Playlists { get; set; }
    }

    internal class UserPlaylistsResponse
    {
        [JsonProperty(PropertyName = "user")]
        public User User { get; set; }

        [JsonProperty(PropertyName = "playlists")]
        public DeserializableFragment<Playlist> Playlists { get; set; }
    }

    internal class User
    {
        [JsonProperty(PropertyName = "id")]
        public UInt64 Id { get; set; }

        /// <summary>
        /// The login key is exposed as Username.
        /// </summary>
        [JsonProperty(PropertyName = "login")]
        public String Username { get; set; }
    }

    public class Session
    {
        /// <summary>
        /// Carries plain strings with no JSON mapping attributes, so any decoding relies on the
        /// property names themselves.
        /// </summary>
        public String SessionId { get; set; }

        public String UserId { get; set; }
    }
}
