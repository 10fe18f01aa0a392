/*
 * Decides which playlist actions may be offered for an item, using tag values read through the tag
 * manager. Track checks look at the Browse.Id and Playlist.RemoveFrom tags. Editing and deleting
 * both go through IsUserPlaylist, so either both are allowed or both are refused.
 */
using System;
using System.Linq;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using CyreTro.Os.App.Support.Types;

namespace CyreTro.Qobuz.MediaEndpoint
{
    public class QobuzPlaylistChecker : IMediaEndpointPlaylistsChecker
    {
        readonly ITagManager tagManager;
        readonly string serviceID;

        public QobuzPlaylistChecker(string serviceID, ITagManager tagManager)
        {
            this.tagManager = tagManager;
            this.serviceID = serviceID;
        }

        public string ServiceId => serviceID;

        public bool CanAddToPlaylist(IMediaMetadata metadata)
        {
            // isContainer is null when metadata is not an IMediaDatum or its Type has no first
            // entry. An item that carries a type is refused, and so is one without a non-empty
            // Browse.Id, the value AddItemsToPlaylist sends as its track id.
            var isContainer = (metadata as IMediaDatum)?.Type.FirstOrDefault();
            return isContainer == null && !string.IsNullOrEmpty(metadata[tagManager.Browse.Id]?.Value);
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

        bool IsUserPlaylist(IMediaMetadata metadata)
        {
            var type = metadata[tagManager.Playlist.PlaylistType]?.Value;
            
            // The tag must hold exactly the enum member's name, "User", compared case-sensitively.
            return type == EPlaylistType.User.ToString();
        }
    }
}
