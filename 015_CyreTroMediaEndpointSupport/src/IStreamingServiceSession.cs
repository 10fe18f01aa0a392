using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// Interface for an authenticated session with the streaming API.
    /// </summary>
    public interface IStreamingServiceSession
    {
        /// <summary>
        /// Check this before Execute; requests made while unauthenticated go out without valid
        /// credentials.
        /// </summary>
        bool IsAuthenticated { get; }

        Task<IRestResponse<T>> Execute<T>(IRestRequest aRequest, CancellationToken aCancellationToken);
        Task<IRestResponse> Execute(IRestRequest aRequest, CancellationToken aCancellationToken);
    }
}
