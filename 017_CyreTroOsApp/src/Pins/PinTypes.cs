namespace CyreTro.Os.App.Pins
{
    /// <summary>What a pin points at; the lower-case member name is the type written into pin URIs.</summary>
    public enum EPinType
    {
        Track,
        Album,
        Artist,
        Playlist,
        Genre,
        Mix,
        Container,
        Preset,
        Radio,
        Station,
        Program,
        Uri,
        DynamicCollection,
        Invocable,
        InvocationSender,
        TrackInvocation,
        PlaylistInvocation,
        AlbumsInvocation,
        DynamicInvocation,
        TracksToPlaylist,
        AirableListing,
        AudioArtist,
        AudioGenre,
        AudioPodcast
    }

    /// <summary>How a pin is resolved; the lower-case member name is the pin mode.</summary>
    public enum EPinMode
    {
        Source
    }

    /// <summary>What the request in a pin URI answers with; written lower case as its "response" parameter.</summary>
    public enum EPinResponseType
    {
        Track,
        Album,
        Artist,
        Artists,
        ArtistAlbums,
        Playlist,
        Container,
        TracksToPlaylist
    }
}
