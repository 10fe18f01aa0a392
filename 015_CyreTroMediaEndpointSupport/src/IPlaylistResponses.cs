namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// The results of the IMediaEndpointPlaylists operations, one type per operation.
    /// </summary>
    public interface IPlaylistAddResponse : IPlaylistResponse { }
    public interface IPlaylistRemoveResponse : IPlaylistResponse { }
    public interface IPlaylistMoveResponse : IPlaylistResponse { }
    public interface IPlaylistModifyResponse : IPlaylistResponse { }
    public interface IPlaylistClearResponse : IPlaylistResponse { }
    public interface IPlaylistCreateResponse : IPlaylistResponse { }
}
