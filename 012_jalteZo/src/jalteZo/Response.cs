using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace jalteZo
{
    /// <summary>
    /// These six types add nothing to CloudPlaylistResponse; each exists only to carry its
    /// operation's interface, so a caller can tell a create result from a clear or move result.
    /// </summary>
    public class CloudPlaylistCreateResponse : CloudPlaylistResponse, IPlaylistCreateResponse
    {
        /// <summary>
        /// Both arguments pass unchanged to the base constructor; nothing here checks them.
        /// </summary>
        public CloudPlaylistCreateResponse(IMediaDatum response, bool success) : base(response, success) { }
    }

    public class CloudPlaylistModifyResponse : CloudPlaylistResponse, IPlaylistModifyResponse
    {
        public CloudPlaylistModifyResponse(IMediaDatum response, bool success) : base(response, success) { }
    }

    public class CloudPlaylistClearResponse : CloudPlaylistResponse, IPlaylistClearResponse
    {
        public CloudPlaylistClearResponse(IMediaDatum response, bool success) : base(response, success) { }
    }

    public class CloudPlaylistAddResponse : CloudPlaylistResponse, IPlaylistAddResponse
    {
        public CloudPlaylistAddResponse(IMediaDatum response, bool success) : base(response, success) { }
    }

    public class CloudPlaylistRemoveResponse : CloudPlaylistResponse, IPlaylistRemoveResponse
    {
        public CloudPlaylistRemoveResponse(IMediaDatum response, bool success) : base(response, success) { }
    }

    public class CloudPlaylistMoveResponse : CloudPlaylistResponse, IPlaylistMoveResponse
    {
        public CloudPlaylistMoveResponse(IMediaDatum response, bool success) : base(response, success) { }
    }
}
