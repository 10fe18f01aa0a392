/*
 * Declares shared types for the Qobuz endpoint: a handler delegate that receives the tag that
 * changed, the browse roots, a resolution label and the set of display strings the endpoint needs.
 * None of them hold logic. Implementations of ILocalisation supply the actual text.
 */
using CyreTro.Os.App;

namespace CyreTro.Qobuz.MediaEndpoint
{
    public delegate void FavouritesChangedEventHandler(ITag favouritesChanged);

    /// <summary>
    /// Member names begin in lowercase, so ToString on a value yields exactly these spellings, such
    /// as "myQobuz".
    /// </summary>
    public enum EQobuzBrowseRoot
    {
        featured,
        genres,
        myQobuz,
        newReleases,
        qobuzPlaylists,
        mostStreamed,
        bestSellers,
        qobuzPicks,
        pressAwards
    }

    public static class Resolution
    {
        /// <summary>
        /// Fixed label text, used as it stands rather than drawn from ILocalisation.
        /// </summary>
        public const string kHigh = "Hi-Res";
    }

    /// <summary>
    /// Properties are grouped into root categories, category titles and other labels. Each one
    /// returns display text, so an implementation must supply every one of them.
    /// </summary>
    public interface ILocalisation
    {
        // root catagories
        string Favourites { get; }
        string FavouriteArtists { get; }
        string FavouriteAlbums { get; }
        string FavouritePlaylists { get; }
        string FavouriteTracks { get; }
        string GenreTab { get; }
        string UserPlaylists { get; }

        // category titles
        string ArtistTab { get; }
        string AlbumTab { get; }
        string PlaylistTab { get; }
        string TrackTab { get; }
        string Purchased { get; }
        string PurchasedAlbums { get; }
        string PurchasedTracks { get; }
        string DiscoverTab { get; }
        string NewReleases { get; }
        string QobuzPlaylists { get; }
        string MostStreamed { get; }
        string BestSellers { get; }
        string QobuzPicks { get; }
        string PressAwards { get; }
        string MyQobuzTab { get; }

        // misc
        string Trending { get; }
        string TopAlbums { get; }
        string TopTracks { get; }
        string LatestRelease { get; }
        string Albums { get; }
        string AppearsOn { get; }
        string ArtistSuggestions { get; }
    }
}
