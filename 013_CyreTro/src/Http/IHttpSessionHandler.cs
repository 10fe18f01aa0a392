/*
 * Handles one request, given its response handler, a cancellation token and a completion callback.
 */
using System;
using System.Threading;

namespace CyreTro.Http
{
    interface IHttpSessionHandler
    {
        void Process(IHttpRx aRequest, IHttpTxHandler aResponseHandler, CancellationToken aCancellationToken, Action aCallback);
    }
}
