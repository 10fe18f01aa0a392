/*
 * Reports whether a playlist request succeeded, alongside the media datum it returned.
 */
using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    public interface IPlaylistResponse
    {
        bool Success {get;}
        IMediaDatum Response {get;}
    }
}
