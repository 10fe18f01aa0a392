using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// Tells which playlist actions a service allows for an item, without asking the service.
    /// </summary>
    public interface IMediaEndpointPlaylistsChecker
    {
        string ServiceId { get; }
        bool CanAddToPlaylist(IMediaMetadata metadata);
        bool CanItemBeRemovedFromPlaylist(IMediaMetadata metadata);
        bool CanModifyPlaylistDetails(IMediaMetadata metadata);
        bool IsPlaylistThatCanBeDeleted(IMediaMetadata metadata);
    }
}
