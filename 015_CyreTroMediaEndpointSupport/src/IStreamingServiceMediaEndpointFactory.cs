using System;
using System.Threading;

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// Callback based: exactly one of aCallback or aError is expected per Create call.
    /// </summary>
    public interface IStreamingServiceMediaEndpointFactory
    {
        /// <summary>
        /// Create instances of the media endpoint service.
        /// </summary>
        void Create(CancellationToken aCancellationToken,
            Action<IStreamingServiceMediaEndpoint> aCallback,
            Action<Exception> aError);
    }
}
