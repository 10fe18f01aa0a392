/*
 * Turns each call into a GET request under one base URI. Path placeholders are filled with
 * AddUrlSegment and options are added with AddQueryString. Nothing is sent here; callers execute
 * the returned request. The browse helpers all build on GetBrowseRootContainer by adding a final
 * path step.
 */
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Tidal
{
    /// <summary>
    /// Builds the service's requests as absolute URLs under the session's base URI, so that a pin can carry the request
    /// path and replay it later.
    /// </summary>
    public class TidalRequestFactory
    {
        private readonly string iBaseUri;

        public TidalRequestFactory(string aBaseUri)
        {
            // Trailing slashes are trimmed and exactly one is added, so "base//" and "base" both
            // become "base/". The relative paths below then join without a doubled slash.
            iBaseUri = aBaseUri.TrimEnd('/') + "/";
        }

        private IRestRequest Get(string aPath)
        {
            return RestRequest.Get().WithUrl(iBaseUri + aPath);
        }

        /// <summary>
        /// The path is set as one segment value, so GetBrowseRootAlbums with root "pages" and path
        /// "rock" fills {path} with "rock/albums".
        /// </summary>
        public IRestRequest GetBrowseRootContainer(string aRoot, string aPath) => Get("{root}/{path}").AddUrlSegment("root", aRoot).AddUrlSegment("path", aPath);
        public IRestRequest GetBrowseRootAlbums(string aRoot, string aPath) => GetBrowseRootContainer(aRoot, aPath + "/albums");
        public IRestRequest GetBrowseRootArtists(string aRoot, string aPath) => GetBrowseRootContainer(aRoot, aPath + "/artists");
        public IRestRequest GetBrowseRootPlaylists(string aRoot, string aPath) => GetBrowseRootContainer(aRoot, aPath + "/playlists");
        public IRestRequest GetBrowseRootTracks(string aRoot, string aPath) => GetBrowseRootContainer(aRoot, aPath + "/tracks");

        public IRestRequest GetAlbum(uint aId) => Get("albums/{id}").AddUrlSegment("id", aId);
        public IRestRequest GetAlbumTracks(uint aId) => Get("albums/{id}/tracks").AddUrlSegment("id", aId);

        public IRestRequest GetArtist(uint aId) => Get("artists/{id}").AddUrlSegment("id", aId);
        /// <summary>
        /// bool.ToString gives "True" or "False", which is lowered here to "true" or "false".
        /// </summary>
        public IRestRequest GetArtistBio(uint aId, bool aIncludeImageLinks) => Get("artists/{id}/bio").AddUrlSegment("id", aId).AddQueryString("includeImageLinks", aIncludeImageLinks.ToString().ToLowerInvariant());
        public IRestRequest GetArtistTopTracks(uint aId) => Get("artists/{id}/toptracks").AddUrlSegment("id", aId);
        /// <summary>
        /// The filter is sent as the enum member's name.
        /// </summary>
        public IRestRequest GetArtistAlbums(uint aId, EAlbumTypeFilter aFilter) => Get("artists/{id}/albums").AddUrlSegment("id", aId).AddQueryString("filter", aFilter.ToString());

        public IRestRequest GetPlaylist(string aUuid) => Get("playlists/{uuid}").AddUrlSegment("uuid", aUuid);
        public IRestRequest GetPlaylistTracks(string aUuid) => Get("playlists/{uuid}/tracks").AddUrlSegment("uuid", aUuid);
        public IRestRequest GetUserPlaylists(string aUserId) => Get("users/{id}/playlists").AddUrlSegment("id", aUserId);

        public IRestRequest GetFavouriteAlbums(string aUserId) => Get("users/{id}/favorites/albums").AddUrlSegment("id", aUserId);
        public IRestRequest GetFavouriteArtists(string aUserId) => Get("users/{id}/favorites/artists").AddUrlSegment("id", aUserId);
        public IRestRequest GetFavouritePlaylists(string aUserId) => Get("users/{id}/favorites/playlists").AddUrlSegment("id", aUserId);
        public IRestRequest GetFavouriteTracks(string aUserId) => Get("users/{id}/favorites/tracks").AddUrlSegment("id", aUserId);

        /// <summary>
        /// Mixes come from a fixed page path and need no user id.
        /// </summary>
        public IRestRequest GetUserMixes() => Get("pages/my_collection_my_mixes");
        public IRestRequest GetMixTracks(string aMixId) => Get("mixes/{id}/items").AddUrlSegment("id", aMixId);
        public IRestRequest SearchTopHits(string aQuery) => Get("search/top-hits").AddQueryString("query", aQuery);
    }
}
