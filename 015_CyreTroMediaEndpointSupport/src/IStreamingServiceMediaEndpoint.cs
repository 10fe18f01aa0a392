using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// The media endpoint of a streaming service, as its IStreamingServiceMediaEndpointFactory creates it.
    /// </summary>
    public interface IStreamingServiceMediaEndpoint : IProxyMediaEndpoint
    {
    }
}
