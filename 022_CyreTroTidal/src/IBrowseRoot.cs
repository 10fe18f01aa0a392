namespace CyreTro.Tidal
{
    /// <summary>
    /// An entry point for browsing, with flags that show which kinds of content it holds.
    /// </summary>
    public interface IBrowseRoot
    {
        string Name { get; }
        string Path { get; }

        // Don't want to include the RootType enum here so making
        // it a string and dealing with appropriately
        string RootType { get; }

        bool HasPlaylists { get; }
        bool HasArtists { get; }
        bool HasAlbums { get; }
        bool HasTracks { get; }

        /// <summary>
        /// Browse roots also offer artwork, both by preset resolution and by explicit size.
        /// </summary>
        string ArtworkUri(EArtworkResolution aArtworkResolution);
        string ArtworkUri(uint aWidth, uint aHeight);
    }
}
