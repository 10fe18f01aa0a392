/*
 * Creates a proxy media endpoint asynchronously and takes a CancellationToken so callers can
 * abandon creation.
 */
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace StreamingService
{
    internal interface IStreamingServiceEndpointFactory
    {
        Task<IProxyMediaEndpoint> CreateEndpoint(CancellationToken cancellationToken);
    }
}
