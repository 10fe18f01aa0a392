/*
 * Holds the 29 display labels the endpoint uses for tabs and list titles, fixed when the object is
 * built. All arguments are strings taken by position, so swapping two of them still compiles and
 * shows up only as a wrong label. Each property returns its argument unchanged, with no check for
 * null or empty values.
 */
namespace CyreTro.Qobuz.MediaEndpoint
{
    /// <summary>
    /// The endpoint's labels, given once in the order of the arguments.
    /// </summary>
    public class Localisation(string artistTab, string albumTab, string playlistTab, string trackTab, string favourites, string favouriteArtists,
        string favouriteAlbums, string favouritePlaylists, string favouriteTracks, string purchased, string purchasedAlbums, string purchasedTracks,
        string userPlaylists, string discoverTab, string genreTab, string newReleases, string qobuzPlaylists, string mostStreamed, string bestSellers,
        string qobuzPicks, string pressAwards, string myQobuzTab, string trending, string topAlbums, string topTracks, string latestRelease,
        string albums, string appearsOn, string artistSuggestions) : ILocalisation
    {
        public string ArtistTab => artistTab;
        public string AlbumTab => albumTab;
        public string PlaylistTab => playlistTab;
        public string TrackTab => trackTab;
        public string Favourites => favourites;
        public string FavouriteArtists => favouriteArtists;
        public string FavouriteAlbums => favouriteAlbums;
        public string FavouritePlaylists => favouritePlaylists;
        public string FavouriteTracks => favouriteTracks;
        public string Purchased => purchased;
        public string PurchasedAlbums => purchasedAlbums;
        public string PurchasedTracks => purchasedTracks;
        public string UserPlaylists => userPlaylists;
        public string DiscoverTab => discoverTab;
        public string GenreTab => genreTab;
        /// <summary>
        /// NewReleases, QobuzPlaylists, MostStreamed, BestSellers, QobuzPicks, PressAwards,
        /// GenreTab and MyQobuzTab title the eight tabs that the endpoint's FetchTabs lists, in
        /// that order.
        /// </summary>
        public string NewReleases => newReleases;
        public string QobuzPlaylists => qobuzPlaylists;
        public string MostStreamed => mostStreamed;
        public string BestSellers => bestSellers;
        public string QobuzPicks => qobuzPicks;
        public string PressAwards => pressAwards;
        public string MyQobuzTab => myQobuzTab;
        public string Trending => trending;
        public string TopAlbums => topAlbums;
        public string TopTracks => topTracks;
        public string LatestRelease => latestRelease;
        public string Albums => albums;
        public string AppearsOn => appearsOn;
        public string ArtistSuggestions => artistSuggestions;
    }
}
