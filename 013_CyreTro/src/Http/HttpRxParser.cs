/*
 * Turns the header lines read from a TCP stream into an HttpRx and hands it to a callback. It
 * hands null instead when the stream yields no headers or the request line does not split into
 * three parts. The stored callback is replaced on each Read, so one parser serves every request of
 * a connection in turn. The extension method waits on a handle but throws once the stream's
 * cancellation token fires.
 */
using System;
using System.Linq;
using System.Threading;

using CyreTro.Tcp;

using System.Diagnostics.CodeAnalysis;

namespace CyreTro.Http
{
    internal class HttpRxParser
    {
        private readonly ITcpStream iStream;
        private Action<IHttpRx> iCallback;
        private HttpRx iRequest;

        public HttpRxParser(ITcpStream aStream)
        {
            iStream = aStream;
        }

        public void Read(Action<IHttpRx> aCallback)
        {
            iCallback = aCallback;
            iStream.ReadHeaders(Headers);
        }

        private void Headers(System.Collections.Generic.IEnumerable<string> aHeaders)
        {
            if (aHeaders == null)
            {
                iCallback(null);
                return;
            }

            // For "GET /a%20b?x=1 HTTP/1.1" this gives method GET, path "/a b", query "x=1" (left
            // escaped) and protocol HTTP/1.1.
            var parts = aHeaders.First().Split(' ');
            if (parts.Length != 3)
            {
                iCallback(null);
                return;
            }

            var method = parts[0];
            var protocol = parts[2];

            var pair = parts[1].Split(new[] { '?' }, 2);
            string path;
            string query;
            if (pair.Length == 2)
            {
                path = Uri.UnescapeDataString(pair[0]);
                query = pair[1];
            }
            else
            {
                path = Uri.UnescapeDataString(parts[1]);
                query = string.Empty;
            }

            iRequest = new HttpRx(method, path, query, protocol, iStream);

            foreach (var header in aHeaders.Skip(1))
            {
                // Splits at the first colon only, so "Host: h:80" keeps " h:80" with its leading
                // space; lines without a colon are dropped.
                var pieces = header.Split(new[] { ':' }, 2);
                if (pieces.Length == 2) iRequest.AddHeader(pieces[0], pieces[1]);
            }

            // Open must follow the header loop because it reads Content-Length.
            iRequest.Open();
            iCallback(iRequest);
        }
    }

    internal static class HttpRxExtensions
    {
        public static void Wait(this System.Threading.WaitHandle aWaitHandle, System.Threading.CancellationToken aCancellationToken)
        {
            // WaitAny returns the lowest signalled index, so if both handles are set, the data
            // handle wins and no exception is thrown.
            if (WaitHandle.WaitAny(new WaitHandle[] { aWaitHandle, aCancellationToken.WaitHandle }) > 0)
            {
                aCancellationToken.ThrowIfCancellationRequested();
            }
        }
    }
}
