namespace CyreTro.Os.App.Support.Types
{
    /// <summary>The kinds of playlist a service reports; stored in the playlist-type tag by member name.</summary>
    public enum EPlaylistType
    {
        Generic,
        User,
        UserPlaylist,
        Official,
        ExtPlaylist,
        Managed
    }
}
