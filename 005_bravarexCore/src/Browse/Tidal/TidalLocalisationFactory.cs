/*
 * Builds the Tidal browse Localisation by asking the text provider for every tab and
 * artist-section label, each looked up by a key constant and paired with English default text.
 * Create passes the results to the Localisation constructor by position, so the argument order is
 * what decides which label lands in which slot.
 */
using CyreTro.Os.App;
using CyreTro.Tidal.MediaEndpoint;

namespace bravarex.Core.Browse.Tidal
{
    internal static class TidalLocalisationFactory
    {
		/// <summary>
		/// Keys starting with "Tab." name the browse tabs. These strings are what the text provider
		/// is searched for, so renaming a value here changes which translation is found.
		/// </summary>
		const string kAlbumsTab = "Tab.Albums";
		const string kArtistsTab = "Tab.Artists";
		const string kTracksTab = "Tab.Tracks";
		const string kMoodsTab = "Tab.Moods";
		const string kPlaylistsTab = "Tab.Playlists";
		const string kMyArtistTab = "Tab.MyArtists";
		const string kMyAlbumsTab = "Tab.MyAlbums";
		const string kMyPlaylists = "Tab.MyPlaylists";
		const string kMyTracks = "Tab.MyTracks";
		const string kUserPlaylists = "Tab.UserPlaylists"; // ohtidal specific
		const string kNewAlbums = "Tab.NewAlbums";
		const string kNewPlaylists = "Tab.NewPlaylists";
		const string kNewTracks = "Tab.NewTracks";
		const string kRecommendedAlbums = "Tab.RecommendedAlbums";
		const string kRecommendedPlaylists = "Tab.RecommendedPlaylists";
		const string kRecommendedTracks = "Tab.RecommendedTracks";
		const string kLocalAlbums = "Tab.LocalAlbums";
		const string kLocalPlaylists = "Tab.LocalPlaylists";
		const string kLocalTracks = "Tab.LocalTracks";
		const string kTopAlbums = "Tab.TopAlbums";
		const string kTopTracks = "Tab.TopTracks"; // ohtidal specific
		const string kExclusivePlaylists = "Tab.ExclusivePlaylists";
		const string kWhatsNewTab = "Tab.WhatsNew";
		const string kTidalRising = "Tab.TidalRising";
		const string kGenresTab = "Tab.Genres";
		const string kMyMixesTab = "Tab.MyMixes";
		const string kMyTidalTab = "Tab.MyTidal";
		const string kRisingAlbums = "Tab.RisingAlbums";
		const string kRisingPlaylists = "Tab.RisingPlaylists";
		const string kRisingTracks = "Tab.RisingTracks";
		/// <summary>
		/// Keys starting with "Artist." name the sections of an artist page. They are separate from
		/// the tab keys, so the artist "Albums" section and the "Albums" tab can be translated
		/// differently.
		/// </summary>
		const string kArtistAlbums = "Artist.Albums";
		const string kArtistEPsAndSingles = "Artist.EPsAndSingles";
		const string kArtistAppearsOn = "Artist.AppearsOn";
		const string kArtistSimilar = "Artist.Similar";
		/// <summary>
		/// The constant is called Related, but its key is "Artist.SuggestedArtists", so
		/// translations must be stored under that key.
		/// </summary>
		const string kArtistRelated = "Artist.SuggestedArtists";
		const string kArtistInfluencers = "Artist.Influencers";
        /// <summary>
        /// Makes one Text lookup per key, 36 in all, and returns a new Localisation each time it is
        /// called.
        /// </summary>
        public static Localisation Create(string[] locale, ILocalisedTextProvider textProvider)
        {
            // Every argument is a string and they are matched to the constructor's parameters
            // purely by position. If two lines are swapped or one is inserted, labels move to the
            // wrong tabs and the compiler reports no error, so keep this list in step with the
            // constructor's parameter order.
            return new Localisation(
                textProvider.Text(kArtistsTab, "Artists"),
                textProvider.Text(kAlbumsTab, "Albums"),
                textProvider.Text(kMoodsTab, "Moods"),
                textProvider.Text(kPlaylistsTab, "Playlists"),
                textProvider.Text(kTracksTab, "Tracks"),
                textProvider.Text(kMyArtistTab, "Favourite Artists"),
                textProvider.Text(kMyAlbumsTab, "Favourite Albums"),
                textProvider.Text(kMyPlaylists, "Favourite Playlists"),
                textProvider.Text(kMyTracks, "Favourite Tracks"),
                textProvider.Text(kUserPlaylists, "My Playlists"), // ohtidal specific
                textProvider.Text(kNewAlbums, "New Albums"),
                textProvider.Text(kNewPlaylists, "New Playlists"),
                textProvider.Text(kNewTracks, "New Tracks"),
                textProvider.Text(kRecommendedAlbums, "Recommended Albums"),
                textProvider.Text(kRecommendedPlaylists, "Recommended Playlists"),
                textProvider.Text(kRecommendedTracks, "Recommended Tracks"),
                textProvider.Text(kLocalAlbums, "Local Albums"),
                textProvider.Text(kLocalPlaylists, "Local Playlists"),
                textProvider.Text(kLocalTracks, "Local Tracks"),
                textProvider.Text(kTopAlbums, "Top 20 Albums"),
                textProvider.Text(kTopTracks, "Top 20 Tracks"), // ohtidal specific
                textProvider.Text(kExclusivePlaylists, "Exlusive Playlists"),
                textProvider.Text(kWhatsNewTab, "What's New"),
                textProvider.Text(kTidalRising, "TIDAL Rising"),
                textProvider.Text(kGenresTab, "Genres"),
                textProvider.Text(kMyMixesTab, "My Mixes"),
                textProvider.Text(kMyTidalTab, "My Tidal"),
                textProvider.Text(kRisingAlbums, "TIDAL Rising - Albums"),
                textProvider.Text(kRisingPlaylists, "TIDAL Rising - Playlists"),
                textProvider.Text(kRisingTracks, "TIDAL Rising - Tracks"),
                textProvider.Text(kArtistAlbums, "Albums"),
                textProvider.Text(kArtistEPsAndSingles, "EPs & Singles"),
                textProvider.Text(kArtistAppearsOn, "Appears On"),
                textProvider.Text(kArtistSimilar, "Similar Artists"),
                textProvider.Text(kArtistRelated, "Related Artists"),
                textProvider.Text(kArtistInfluencers, "Influencers")
            );
        }
    }
}
