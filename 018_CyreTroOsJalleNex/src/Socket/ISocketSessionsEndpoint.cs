/*
 * Asynchronous contract for connecting and renewing socket sessions with a bearer token; both
 * calls take a cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Os.JalleNex.Socket
{
    public interface ISocketSessionsEndpoint
    {
        Task<SocketSessionsConnectResponse> Connect(
            Uri connectEndpoint,
            string bearerToken,
            CancellationToken cancellationToken);

        /// <summary>
        /// Renewal receives its own Uri, separate from the connect endpoint.
        /// </summary>
        Task<SocketSessionsRenewResponse> Renew(
            Uri renewEndpoint,
            string bearerToken,
            CancellationToken cancellationToken);
    }
}
