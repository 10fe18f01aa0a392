/*
 * Abstract base for playlist responses that stores a success flag and the response datum given at
 * construction; subclasses may reassign both through the protected setters.
 */
namespace jalteZo
{
    using CyreTro.MediaEndpoint.Support;
    using CyreTro.Os.App;

    public abstract class CloudPlaylistResponse : IPlaylistResponse
    {
        public CloudPlaylistResponse(IMediaDatum response, bool success)
        {
            this.Success = success;
            this.Response = response;
        }

        public bool Success { get; protected set; }

        public IMediaDatum Response { get; protected set; }
    }
}
