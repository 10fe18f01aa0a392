/*
 * Defines response types for six cloud playlist operations: create, modify, clear, add, remove and
 * move. Each subclasses CloudPlaylistResponse, adds no members, and passes its playlist datum and
 * success flag unchanged to the base constructor, so the types differ only in the operation
 * interface they implement.
 */
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace jalteZo
{
    /// <summary>
    /// The implemented interface, not any stored field, is what marks this result as belonging to a
    /// create operation.
    /// </summary>
    public class CloudPlaylistCreateResponse : CloudPlaylistResponse, IPlaylistCreateResponse
    {
        public CloudPlaylistCreateResponse(IMediaDatum playlist, bool success) : base(playlist, success) { }
    }

    public class CloudPlaylistModifyResponse : CloudPlaylistResponse, IPlaylistModifyResponse
    {
        public CloudPlaylistModifyResponse(IMediaDatum playlist, bool success) : base(playlist, success) { }
    }

    public class CloudPlaylistClearResponse : CloudPlaylistResponse, IPlaylistClearResponse
    {
        public CloudPlaylistClearResponse(IMediaDatum playlist, bool success) : base(playlist, success) { }
    }

    public class CloudPlaylistAddResponse : CloudPlaylistResponse, IPlaylistAddResponse
    {
        public CloudPlaylistAddResponse(IMediaDatum playlist, bool success) : base(playlist, success) { }
    }

    public class CloudPlaylistRemoveResponse : CloudPlaylistResponse, IPlaylistRemoveResponse
    {
        public CloudPlaylistRemoveResponse(IMediaDatum playlist, bool success) : base(playlist, success) { }
    }

    public class CloudPlaylistMoveResponse : CloudPlaylistResponse, IPlaylistMoveResponse
    {
        public CloudPlaylistMoveResponse(IMediaDatum playlist, bool success) : base(playlist, success) { }
    }
}
