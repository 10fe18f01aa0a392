/*
 * Builds the Qobuz browse endpoint's Localisation object from the app's localised text provider.
 * Each of the twenty-nine entries passes a lookup key and an English string to
 * ILocalisedTextProvider.Text. The results are handed to the Localisation constructor by position.
 * The keys are grouped by prefix. Tab covers browse tabs and the favourite and purchased sections.
 * Qobuz covers catalogue sections such as new releases or best sellers. Artist covers sections on
 * an artist page.
 */
using CyreTro.Os.App;

namespace bravarex.Core.Browse.Qobuz
{
    static class QobuzLocalisationFactory
    {
        /// <summary>
        /// Lookup keys sent to the text provider. kAlbumsTab and kAlbums both go with the English
        /// text "Albums", but they are distinct keys. The provider is asked for the tab label and
        /// the artist-page section label separately.
        /// </summary>
        private const string kAlbumsTab = "Tab.Albums";
        private const string kArtistsTab = "Tab.Artists";
        private const string kTracksTab = "Tab.Tracks";
        private const string kPlaylistsTab = "Tab.Playlists";
        private const string kMyArtistTab = "Tab.MyArtists";
        private const string kMyAlbumsTab = "Tab.MyAlbums";
        private const string kMyPlaylists = "Tab.MyPlaylists";
        private const string kMyTracks = "Tab.MyTracks";
        private const string kUserPlaylists = "Tab.UserPlaylists";
        private const string kPurchasedAlbums = "Tab.PurchasedAlbums";
        private const string kPurchasedTracks = "Tab.PurchasedTracks";
        private const string kDiscoverTab = "Tab.Discover";
        private const string kNewReleases = "Qobuz.NewReleases";
        private const string kQobuzPlaylists = "Qobuz.Playlists";
        private const string kMostStreamed = "Qobuz.MostStreamed";
        private const string kBestSellers = "Qobuz.BestSellers";
        private const string kQobuzBestPicks = "Qobuz.BestPicks";
        private const string kPressAwards = "Qobuz.PressAwards";
        private const string kTrending = "Qobuz.Trending";
        private const string kTopAlbums = "Qobuz.TopAlbums";
        private const string kPurchasedTab = "Tab.Purchased";
        private const string kMyQobuzTab = "Tab.MyQobuz";
        private const string kGenreTab = "Tab.Genres";
        private const string kFavouritesTab = "Tab.Favourites";
        private const string kTopTracks = "Artist.TopTracks";
        private const string kLatestRelease = "Artist.LatestRelease";
        private const string kAlbums = "Artist.Albums";
        private const string kAppearsOn = "Artist.AppearsOn";
        private const string kSuggestedArtists = "Artist.SuggestedArtists";

        /// <summary>
        /// Makes one Text call per entry and returns a new Localisation on every call. Nothing is
        /// cached, so a later call picks up whatever the provider returns at that time.
        /// </summary>
        public static CyreTro.Qobuz.MediaEndpoint.Localisation Create(string[] locale, ILocalisedTextProvider textProvider)
        {
            // English strings that go with each key in the Text call. artistAlbums repeats the
            // albums text but is paired with the Artist.Albums key rather than the tab key.
            const string albums = "Albums";
            const string artists = "Artists";
            const string tracks = "Tracks";
            const string playlists = "Playlists";
            const string favourites = "Favourites";
            const string myArtists = "Favourite Artists";
            const string myAlbums = "Favourite Albums";
            const string myPlaylists = "Favourite Playlists";
            const string myTracks = "Favourite Tracks";
            const string purchased = "Purchased";
            const string purchasedAlbums = "Purchased Albums";
            const string purchasedTracks = "Purchased Tracks";
            const string userPlaylists = "My Playlists";
            const string discover = "Discover";
            const string genres = "Genres";
            const string newReleases = "New Releases";
            const string qobuzPlaylists = "Qobuz Playlists";
            const string mostStreamed = "Most Streamed";
            const string bestSellers = "Best Sellers";
            const string qobuzPicks = "Qobuz Picks";
            const string pressAwards = "Press Awards";
            const string myQobuz = "My Qobuz";
            const string trending = "Trending";
            const string topAlbums = "Top Albums";
            const string topTracks = "Top Tracks";
            const string latestRelease = "Latest Release";
            const string artistAlbums = "Albums";
            const string appearsOn = "Appears On";
            const string suggestedArtists = "Suggested Artists";

            // All arguments are strings passed by position, so the compiler cannot catch two
            // swapped lines. The first two are artists then albums, which is the reverse of the
            // constant declarations. Moving a line here changes which Localisation parameter
            // receives that text.
            return new CyreTro.Qobuz.MediaEndpoint.Localisation(
                textProvider.Text(kArtistsTab, artists),
                textProvider.Text(kAlbumsTab, albums),
                textProvider.Text(kPlaylistsTab, playlists),
                textProvider.Text(kTracksTab, tracks),
                textProvider.Text(kFavouritesTab, favourites),
                textProvider.Text(kMyArtistTab, myArtists),
                textProvider.Text(kMyAlbumsTab, myAlbums),
                textProvider.Text(kMyPlaylists, myPlaylists),
                textProvider.Text(kMyTracks, myTracks),
                textProvider.Text(kPurchasedTab, purchased),
                textProvider.Text(kPurchasedAlbums, purchasedAlbums),
                textProvider.Text(kPurchasedTracks, purchasedTracks),
                textProvider.Text(kUserPlaylists, userPlaylists),
                textProvider.Text(kDiscoverTab, discover),
                textProvider.Text(kGenreTab, genres),
                textProvider.Text(kNewReleases, newReleases),
                textProvider.Text(kQobuzPlaylists, qobuzPlaylists),
                textProvider.Text(kMostStreamed, mostStreamed),
                textProvider.Text(kBestSellers, bestSellers),
                textProvider.Text(kQobuzBestPicks, qobuzPicks),
                textProvider.Text(kPressAwards, pressAwards),
                textProvider.Text(kMyQobuzTab, myQobuz),
                textProvider.Text(kTrending, trending),
                textProvider.Text(kTopAlbums, topAlbums),
                textProvider.Text(kTopTracks, topTracks),
                textProvider.Text(kLatestRelease, latestRelease),
                textProvider.Text(kAlbums, artistAlbums),
                textProvider.Text(kAppearsOn, appearsOn),
                textProvider.Text(kSuggestedArtists, suggestedArtists)
                );
        }
    }
}
