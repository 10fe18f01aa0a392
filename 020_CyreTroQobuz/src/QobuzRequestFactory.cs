/*
 * Each public method builds and returns an IRestRequest for a GET call to a Qobuz JSON API
 * endpoint. Most URLs come from AppendToBaseUrl, which joins a service segment and a method
 * segment; chained AddQueryString calls then add the query parameters. Genre-filtered variants
 * start from the matching unfiltered builder and add one more parameter, joining id arrays with
 * ToCommaSeparatedValues. The class has no fields besides constants, so one instance can build any
 * number of requests. The purchase builders join their segments without AppendToBaseUrl.
 */
using CyreTro.MediaEndpoint.Support;

using CyreTro.Os.App.Support.Extensions;


namespace CyreTro.Qobuz
{
    public class QobuzRequestFactory
    {
        /// <summary>
        /// Service segments: the first path part after the base URL, such as album in album/get.
        /// </summary>
        private const string kArtistService = "artist";

        private const string kAlbumService = "album";

        private const string kPlaylistService = "playlist";

        private const string kFavouriteService = "favorite";

        private const string kCatalogService = "catalog";
        
        private const string kGenreService = "genre";

        private const string kPurchaseService = "purchase";

        private const string kLabelService = "label";

        /// <summary>
        /// Method segments: the path part that follows the service.
        /// </summary>
        private const string kGet = "get";

        private const string kList = "list";

        private const string kGetFeatured = "getFeatured";

        private const string kGetUserFavourites = "getUserFavorites";

        private const string kGetUserPlaylists = "getUserPlaylists";
        
        private const string kGetUserPurchases = "getUserPurchases";

        private const string kGetSimilarArtists = "getSimilarArtists";

        /// <summary>
        /// Query parameter names and their fixed values start here; each builder pairs a name
        /// constant with a value constant or a caller argument.
        /// </summary>
        private const string kType = "type";

        private const string kFilter = "filter";
        
        private const string kArtistId = "artist_id";

        private const string kAlbumId = "album_id";

        private const string kPlaylistId = "playlist_id";

        private const string kExtra = "extra";

        private const string kGenreId = "genre_id";

        private const string kGenreIds = "genre_ids";

        private const string kArtists = "artists";

        private const string kAlbums = "albums";

        private const string kTracks = "tracks";

        /// <summary>
        /// Fixed values for the type parameter of the getFeatured calls.
        /// </summary>
        private const string kNewReleases = "new-releases";

        private const string kMostStreamed = "most-streamed";

        private const string kEditorPicks = "editor-picks";

        private const string kPressAwards = "press-awards";

        private const string kOwner = "owner";

        private const string kSubscriber = "subscriber";

        private const string kTopTracks = "playlists";
        
        private const string kWithLatestRelease = "albums_with_last_release";

        private const string kAppearsOn = "tracks_appears_on";

        /// <summary>
        /// For albumId "123", this builds the album/get URL with the query album_id=123.
        /// </summary>
        public IRestRequest GetAlbumTracks(string albumId)
        {
            return RestRequest.Get().WithUrl(AppendToBaseUrl(kAlbumService, kGet)).AddQueryString(kAlbumId, albumId);
        }

        /// <summary>
        /// featuredSlug is passed unchanged as the type value of album/getFeatured, so the caller
        /// chooses which featured list is requested.
        /// </summary>
        public IRestRequest GetFeaturedAlbums(string featuredSlug)
        {
            return RestRequest.Get().WithUrl(AppendToBaseUrl(kAlbumService, kGetFeatured)).AddQueryString(kType, featuredSlug);
        }

        public IRestRequest GetFeaturedPlaylists(string featuredSlug)
        {
            return RestRequest.Get().WithUrl(AppendToBaseUrl(kPlaylistService, kGetFeatured)).AddQueryString(kType, featuredSlug);
        }

        /// <summary>
        /// This overload fixes type to editor-picks; the genre overloads that take no slug build on
        /// it.
        /// </summary>
        public IRestRequest GetFeaturedPlaylists()
        {
            return RestRequest.Get().WithUrl(AppendToBaseUrl(kPlaylistService, kGetFeatured)).AddQueryString(kType, kEditorPicks);
        }

        /// <summary>
        /// The request from GetFeaturedPlaylists is extended with genre_ids, so the result carries
        /// both type and genre_ids.
        /// </summary>
        public IRestRequest GetFeaturedPlaylistsByGenre(string featuredSlug, string genreId)
        {
            return GetFeaturedPlaylists(featuredSlug).AddQueryString(kGenreIds, genreId);
        }

        /// <summary>
        /// genreIds is joined by the ToCommaSeparatedValues extension into one genre_ids value.
        /// </summary>
        public IRestRequest GetFeaturedPlaylistsByGenres(string featuredSlug, string[] genreIds)
        {
            return GetFeaturedPlaylists(featuredSlug).AddQueryString(kGenreIds, genreIds.ToCommaSeparatedValues());
        }

        public IRestRequest GetFeaturedPlaylistsByGenre(string genreId)
        {
            return GetFeaturedPlaylists().AddQueryString(kGenreIds, genreId);
        }

        public IRestRequest GetFeaturedPlaylistsByGenres(string[] genreIds)
        {
            return GetFeaturedPlaylists().AddQueryString(kGenreIds, genreIds.ToCommaSeparatedValues());
        }

        /// <summary>
        /// Adds extra=tracks alongside playlist_id on playlist/get; the reply's tracks key is what
        /// Playlist.Tracks reads.
        /// </summary>
        public IRestRequest GetPlaylistTracks(string playlistId)
        {
            return RestRequest.Get().WithUrl(AppendToBaseUrl(kPlaylistService, kGet)).AddQueryString(kPlaylistId, playlistId).AddQueryString(kExtra, kTracks);
        }

        /// <summary>
        /// Favourite albums, tracks and artists share favorite/getUserFavorites and differ only in
        /// the type value.
        /// </summary>
        public IRestRequest GetFavouriteAlbums()
        {
            return RestRequest.Get().WithUrl(AppendToBaseUrl(kFavouriteService, kGetUserFavourites)).AddQueryString(kType, kAlbums);
        }

        /// <summary>
        /// Uses playlist/getUserPlaylists with filter=subscriber; GetUserPlaylists calls the same
        /// endpoint with filter=owner.
        /// </summary>
        public IRestRequest GetFavouritePlaylists()
        {
            return RestRequest.Get().WithUrl(AppendToBaseUrl(kPlaylistService, kGetUserPlaylists)).AddQueryString(kFilter, kSubscriber);
        }

        public IRestRequest GetFavouriteTracks()
        {
            return RestRequest.Get().WithUrl(AppendToBaseUrl(kFavouriteService, kGetUserFavourites)).AddQueryString(kType, kTracks);
        }

        public IRestRequest GetFavouriteArtists()
        {
            return RestRequest.Get().WithUrl(AppendToBaseUrl(kFavouriteService, kGetUserFavourites)).AddQueryString(kType, kArtists);
        }

        /// <summary>
        /// Genre and label lists are requested with no query parameters.
        /// </summary>
        public IRestRequest GetGenres()
        {
            return RestRequest.Get().WithUrl(AppendToBaseUrl(kGenreService, kList));
        }

        public IRestRequest GetArtist(string artistId)
        {
            return RestRequest.Get().WithUrl(AppendToBaseUrl(kArtistService, kGet)).AddQueryString(kArtistId, artistId);
        }

        /// <summary>
        /// Featured artists come from the catalog service rather than album or playlist, with
        /// type=artists.
        /// </summary>
        public IRestRequest GetFeaturedArtists()
        {
            return RestRequest.Get().WithUrl(AppendToBaseUrl(kCatalogService, kGetFeatured)).AddQueryString(kType, kArtists);
        }

        public IRestRequest GetFeaturedArtistsByGenre(string genreId)
        {
            return GetFeaturedArtists().AddQueryString(kGenreIds, genreId);
        }

        public IRestRequest GetFeaturedArtistsByGenres(string[] genreIds)
        {
            return GetFeaturedArtists().AddQueryString(kGenreIds, genreIds.ToCommaSeparatedValues());
        }

        /// <summary>
        /// These artist builders take a uint id, unlike GetArtist's string, and pass it straight to
        /// AddQueryString. The four artist/get variants differ only in their extra value:
        /// playlists, tracks_appears_on, albums or albums_with_last_release.
        /// </summary>
        public IRestRequest GetArtistTopTracks(uint artistId)
        {
            return RestRequest.Get().WithUrl(AppendToBaseUrl(kArtistService, kGet)).AddQueryString(kArtistId, artistId).AddQueryString(kExtra, kTopTracks);
        }

        public IRestRequest GetTracksArtistAppearsOn(uint artistId)
        {
            return RestRequest.Get().WithUrl(AppendToBaseUrl(kArtistService, kGet)).AddQueryString(kArtistId, artistId).AddQueryString(kExtra, kAppearsOn);
        }

        public IRestRequest GetArtistAlbums(uint artistId)
        {
            return RestRequest.Get().WithUrl(AppendToBaseUrl(kArtistService, kGet)).AddQueryString(kArtistId, artistId).AddQueryString(kExtra, kAlbums);
        }

        public IRestRequest GetArtistAlbumsWithLastRelease(uint artistId)
        {
            return RestRequest.Get().WithUrl(AppendToBaseUrl(kArtistService, kGet)).AddQueryString(kArtistId, artistId).AddQueryString(kExtra, kWithLatestRelease);
        }

        /// <summary>
        /// Similar artists have their own method segment, so no extra parameter is added.
        /// </summary>
        public IRestRequest GetSimilarArtists(uint artistId)
        {
            return RestRequest.Get().WithUrl(AppendToBaseUrl(kArtistService, kGetSimilarArtists)).AddQueryString(kArtistId, artistId);
        }

        public IRestRequest GetRecordLabels()
        {
            return RestRequest.Get().WithUrl(AppendToBaseUrl(kLabelService, kList));
        }

        public IRestRequest GetNewReleases()
        {
            return RestRequest.Get().WithUrl(AppendToBaseUrl(kAlbumService, kGetFeatured)).AddQueryString(kType, kNewReleases);
        }

        /// <summary>
        /// The single-genre builders for new releases and top albums use genre_id. Their array
        /// variants, and every other genre filter here, use genre_ids.
        /// </summary>
        public IRestRequest GetNewReleasesByGenre(string genreId)
        {
            return GetNewReleases().AddQueryString(kGenreId, genreId);
        }

        public IRestRequest GetNewReleasesByGenres(string[] genreIds)
        {
            return GetNewReleases().AddQueryString(kGenreIds, genreIds.ToCommaSeparatedValues());
        }

        public IRestRequest GetTopAlbums()
        {
            return RestRequest.Get().WithUrl(AppendToBaseUrl(kAlbumService, kGetFeatured)).AddQueryString(kType, kMostStreamed);
        }

        public IRestRequest GetTopAlbumsByGenre(string genreId)
        {
            return GetTopAlbums().AddQueryString(kGenreId, genreId);
        }

        public IRestRequest GetTopAlbumsByGenres(string[] genreIds)
        {
            return GetTopAlbums().AddQueryString(kGenreIds, genreIds.ToCommaSeparatedValues());
        }

        public IRestRequest GetPressAwards()
        {
            return RestRequest.Get().WithUrl(AppendToBaseUrl(kAlbumService, kGetFeatured)).AddQueryString(kType, kPressAwards);
        }

        public IRestRequest GetPressAwardsByGenre(string genreId)
        {
            // Press awards by a single genre uses genre_ids, unlike the single-genre new-release
            // and top-album builders.
            return GetPressAwards().AddQueryString(kGenreIds, genreId);
        }

        public IRestRequest GetPressAwardsByGenres(string[] genreIds)
        {
            return GetPressAwards().AddQueryString(kGenreIds, genreIds.ToCommaSeparatedValues());
        }

        /// <summary>
        /// Playlists the user owns, selected with filter=owner on the same endpoint that
        /// GetFavouritePlaylists uses.
        /// </summary>
        public IRestRequest GetUserPlaylists()
        {
            return RestRequest.Get().WithUrl(AppendToBaseUrl(kPlaylistService, kGetUserPlaylists)).AddQueryString(kFilter, kOwner);
        }

        /// <summary>
        /// Builds the URL from the purchase service and method segments directly, without
        /// AppendToBaseUrl.
        /// </summary>
        public IRestRequest GetUserPurchases()
        {
            return RestRequest.Get().WithUrl(kPurchaseService + "/" + kGetUserPurchases);
        }

        /// <summary>
        /// Purchased albums and tracks add a type value to the request from GetUserPurchases.
        /// </summary>
        public IRestRequest GetUserPurchasedAlbums()
        {
            return GetUserPurchases().AddQueryString(kType, kAlbums);
        }

        public IRestRequest GetUserPurchasedTracks()
        {
            return GetUserPurchases().AddQueryString(kType, kTracks);
        }

        /// <summary>
        /// Joins the base string, the service and the method with slashes; for example, genre and
        /// list append genre/list. Every builder except the purchase ones goes through here, so a
        /// change to the base URL needs only this line.
        /// </summary>
        private string AppendToBaseUrl(string service, string method)
        {
            return "https://www.qobuz.com/api.json/0.2/" + service + "/" + method;
        }
    }
}
