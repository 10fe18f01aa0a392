/*
 * Data for a playlist rename: the new name and the playlist's media datum.
 */
using bravarex.Core.Common;
using CyreTro.Os.App;

namespace bravarex.Core.Browse.CloudPlaylist.ViewModels
{
    public interface IRenamePlaylistPayload
    {
        string NewName { get; }

        IMediaDatum PlaylistDatum { get; }
    }
}
