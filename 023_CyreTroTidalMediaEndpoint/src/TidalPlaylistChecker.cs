using System.Linq;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using CyreTro.Os.App.Support.Types;

namespace CyreTro.Tidal.MediaEndpoint
{
    /// <summary>
    /// Tells which playlist actions the service allows for an item: tracks can be added, positions of the user's own
    /// playlists removed, and those playlists renamed and deleted.
    /// </summary>
    public class TidalPlaylistChecker : IMediaEndpointPlaylistsChecker
    {
        private readonly ITagManager tagManager;

        public TidalPlaylistChecker(string serviceId, ITagManager tagManager)
        {
            ServiceId = serviceId;
            this.tagManager = tagManager;
        }

        public string ServiceId { get; }

        public bool CanAddToPlaylist(IMediaMetadata metadata)
        {
            return (metadata as IMediaDatum)?.Type.FirstOrDefault() == null && !string.IsNullOrEmpty(metadata[tagManager.Browse.Id]?.Value);
        }

        public bool CanItemBeRemovedFromPlaylist(IMediaMetadata metadata)
        {
            return !string.IsNullOrEmpty(metadata[tagManager.Playlist.RemoveFrom]?.Value);
        }

        public bool CanModifyPlaylistDetails(IMediaMetadata metadata)
        {
            return IsUserPlaylist(metadata);
        }

        public bool IsPlaylistThatCanBeDeleted(IMediaMetadata metadata)
        {
            return IsUserPlaylist(metadata);
        }

        private bool IsUserPlaylist(IMediaMetadata metadata)
        {
            return metadata[tagManager.Playlist.PlaylistType]?.Value == EPlaylistType.User.ToString();
        }
    }
}
