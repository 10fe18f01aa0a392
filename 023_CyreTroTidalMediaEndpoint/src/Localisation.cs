namespace CyreTro.Tidal.MediaEndpoint
{
    /// <summary>
    /// The endpoint's display strings, fixed when created (the app builds one from its localised text).
    /// </summary>
    public record Localisation(
        string ArtistTab, string AlbumTab, string MoodsTab, string PlaylistsTab, string TrackTab,
        string FavouriteArtists, string FavouriteAlbums, string FavouritePlaylists, string FavouriteTracks, string UserPlaylists,
        string NewAlbums, string NewPlaylists, string NewTracks,
        string RecommendedAlbums, string RecommendedPlaylists, string RecommendedTracks,
        string LocalAlbums, string LocalPlaylists, string LocalTracks,
        string TopAlbums, string TopTracks, string ExclusivePlaylists,
        string WhatsNewTab, string TidalRisingTab, string GenreTab, string MyMixes, string MyTidalTab,
        string TidalRisingAlbums, string TidalRisingPlaylists, string TidalRisingTracks,
        string Albums, string EPsAndSingles, string AppearsOn, string Similar, string Related, string Influencers) : ILocalisation;
}
