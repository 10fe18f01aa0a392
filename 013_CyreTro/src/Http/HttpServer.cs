/*
 * Runs an HTTP server on a TcpServer created for the given address, port and connection limit,
 * with itself registered as that server's session handler. Each accepted TCP session arrives at
 * Process, which builds an HttpSessionProcessor around the stream, the HTTP handler, the shared
 * reason-phrase table and the completion callback. Port, Suspend, Resume, diagnostics and Dispose
 * pass straight through to the TCP server.
 */
using System;
using System.Collections.Generic;
using System.Net;
using CyreTro.Tcp;

namespace CyreTro.Http
{
    /// <summary>
    /// An HTTP server on one address and port: a TcpServer whose sessions are each run by an
    /// HttpSessionProcessor handing requests to the session handler.
    /// </summary>
    class HttpServer : ITcpSessionHandler, IDisposable
    {
        /// <summary>
        /// Maps a status code to its reason phrase. The table is static, so every server and
        /// session shares it. Codes not listed here have no entry.
        /// </summary>
        static readonly Dictionary<int, string> kReasonPhrases = new Dictionary<int, string>
        {
            { 100, "Continue" }, { 101, "Switching Protocols" },
            { 200, "OK" }, { 201, "Created" }, { 202, "Accepted" }, { 204, "No Content" }, { 206, "Partial Content" },
            { 301, "Moved Permanently" }, { 302, "Found" }, { 303, "See Other" }, { 304, "Not Modified" }, { 307, "Temporary Redirect" },
            { 400, "Bad Request" }, { 401, "Unauthorized" }, { 403, "Forbidden" }, { 404, "Not Found" }, { 405, "Method Not Allowed" },
            { 408, "Request Timeout" }, { 411, "Length Required" }, { 413, "Request Entity Too Large" }, { 416, "Requested Range Not Satisfiable" },
            { 500, "Internal Server Error" }, { 501, "Not Implemented" }, { 503, "Service Unavailable" }
        };

        readonly IHttpSessionHandler iHandler;
        readonly ITcpServer iServer;

        public HttpServer(IPAddress aAddress, uint aPort, uint aMaxConnections, IHttpSessionHandler aHandler)
        {
            iHandler = aHandler;
            // Passing this as the session handler is how accepted connections reach Process.
            iServer = new TcpServerFactory().Create(new CyreTro.Os.App.IPAddressPortable(aAddress), aPort, aMaxConnections, this);
        }

        public uint Port
        {
            get { return iServer.Port; }
        }

        public void Suspend()
        {
            iServer.Suspend();
        }

        public void Resume()
        {
            iServer.Resume();
        }

        public IEnumerable<ITcpSessionDiagnostics> GetTcpDiagnostics()
        {
            return iServer.GetDiagnostics();
        }

        public void Process(ITcpStream aStream, Action aCallback)
        {
            // The processor is not kept here and this class never calls aCallback, so ending the
            // session rests with the processor.
            new HttpSessionProcessor(aStream, iHandler, kReasonPhrases, aCallback);
        }

        public void Dispose()
        {
            // Only the TCP server is disposed, because this class holds nothing else.
            iServer.Dispose();
        }
    }
}
