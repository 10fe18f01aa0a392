/*
 * Declares a read-only set of string properties, one for each label the browse tabs, favourites,
 * artist sections and playlist lists need, so callers take display text from an implementation
 * rather than fixed literals.
 */
namespace CyreTro.Tidal.MediaEndpoint
{
    /// <summary>
    /// Every member is get-only, so an implementation decides its own strings and callers have no
    /// way to set them through this interface.
    /// </summary>
    public interface ILocalisation
    {
        string FavouriteArtists { get; }
        string FavouriteAlbums { get; }
        string FavouritePlaylists { get; }
        string FavouriteTracks { get; }
        string UserPlaylists { get; }

        string ArtistTab { get; }
        string AlbumTab { get; }
        string MoodsTab { get; }
        string PlaylistsTab { get; }
        string TrackTab { get; }

        string NewAlbums { get; }
        string NewPlaylists { get; }
        string NewTracks { get; }

        string RecommendedAlbums { get; }
        string RecommendedPlaylists { get; }
        string RecommendedTracks { get; }

        string LocalAlbums { get; }
        string LocalPlaylists { get; }
        string LocalTracks { get; }

        string TopAlbums { get; }
        string TopTracks { get; }

        string ExclusivePlaylists { get; }

        string WhatsNewTab { get; }

        string TidalRisingTab { get; }

        string GenreTab { get; }
        string MyMixes { get; }
        string MyTidalTab { get; }
        string TidalRisingAlbums { get; }
        string TidalRisingPlaylists { get; }
        string TidalRisingTracks { get; }

        string Albums { get; }
        string EPsAndSingles { get; }
        string AppearsOn { get; }
        string Similar { get; }
        string Related { get; }
        string Influencers { get; }
    }
}
