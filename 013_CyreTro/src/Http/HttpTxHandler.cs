/*
 * Builds one HTTP response and writes it to the connection while keeping responses on that
 * connection in order. A response created behind an unfinished one queues its header and body
 * bytes until the previous response closes; PreviousComplete then writes the queue and marks it
 * ready. Headers go out once, before the first body write or at Close, so status and headers must
 * be set before either. Join callbacks fire only when this response is both closed and ready,
 * which lets the next response in the chain wait for it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using CyreTro.Tcp;

using System.Diagnostics.CodeAnalysis;

namespace CyreTro.Http
{
    /// <summary>
    /// Represents a Tx of an HTTP message
    /// </summary>
    public class HttpTxHandler
        : IHttpTxHandler, IHttpTxStream
    {
        private readonly IDictionary<int, string> iReasonPhrases;
        private readonly ITcpStream iStream;
        private readonly IHttpRx iRequest;
        private readonly Stream iAdapter;
        /// <summary>
        /// Defaults to 200; setting StatusCode also replaces the reason phrase.
        /// </summary>
        private int iStatusCode;
        private string iReasonPhrase;
        private string iProtocol;
        private readonly Dictionary<string, string[]> iHeaders;
        /// <summary>
        /// Once true, later changes to status and headers no longer reach the wire.
        /// </summary>
        private bool iHeadersWritten;

        private readonly object iLock;
        /// <summary>
        /// Header and body bytes held until the previous response completes.
        /// </summary>
        private readonly Queue<byte[]> iSendQueue;
        private readonly List<Action> iCallbacks;
        /// <summary>
        /// True once the previous response has finished, so bytes may go straight to the stream.
        /// </summary>
        private bool iReady;
        private bool iClosed;

        internal HttpTxHandler(IDictionary<int, string> aReasonPhrases, IHttpRx aRequest, ITcpStream aStream, IHttpTxHandler aPrevious)
        {
            iReasonPhrases = aReasonPhrases;
            iRequest = aRequest;
            iStream = aStream;

            iAdapter = new HttpTxStreamAdapter(this);
            iStatusCode = 200;
            iReasonPhrase = GetReasonPhrase(200);
            // The status line echoes the request's protocol string unless Protocol is changed.
            iProtocol = aRequest.Protocol;
            iHeaders = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            iHeadersWritten = false;

            iLock = new object();
            iSendQueue = new Queue<byte[]>();
            iCallbacks = new List<Action>();
            if (aPrevious != null)
            {
                iReady = false;
                // If the previous response has already finished, Join runs PreviousComplete right
                // away, so iReady is true before the constructor returns.
                aPrevious.Join(PreviousComplete);
            }
            else
            {
                iReady = true;
            }
            iClosed = false;
        }

        private void PreviousComplete()
        {
            lock (iLock)
            {
                // Queued buffers go out in the order they were enqueued, headers first; write
                // errors are swallowed.
                if (iSendQueue.Count > 0)
                {
                    try
                    {
                        iStream.Write(iSendQueue);
                    }
                    catch { }
                }
                // If this response closed while it was waiting, Close deferred its Join callbacks,
                // and they run here.
                if (iClosed)
                {
                    foreach (var callback in iCallbacks)
                    {
                        callback();
                    }
                }
                iReady = true;
            }
        }

        private string GetReasonPhrase(int aStatusCode)
        {
            string phrase;
            // Known codes come from the table; others fall back by class. For example, 302 missing
            // from the table gives "Redirection", and 99 gives "Error".
            if (iReasonPhrases.TryGetValue(aStatusCode, out phrase))
            {
                return phrase;
            }
            if (aStatusCode >= 500)
            {
                return "Server Error";
            }
            if (aStatusCode >= 400)
            {
                return "Client Error";
            }
            if (aStatusCode >= 300)
            {
                return "Redirection";
            }
            if (aStatusCode >= 200)
            {
                return "Successful";
            }
            if (aStatusCode >= 100)
            {
                return "Information";
            }
            return "Error";
        }

        private void WriteHeaders()
        {
            if (!iHeadersWritten)
            {
                iHeadersWritten = true;
                // A response without Content-Length declares an empty body, so a handler writing a
                // body needs to set its own length.
                if (!iHeaders.ContainsKey("Content-Length")) iHeaders.Add("Content-Length", new[] { "0" });
                using (var memory = new MemoryStream())
                {
                    byte[] headers;
                    using (var writer = new StreamWriter(memory))
                    {
                        // HTTP header lines end in CRLF; the blank WriteLine ends the header
                        // block.
                        writer.NewLine = "\r\n";
                        // For example, status 404 with no table entry gives "HTTP/1.1 404 Client
                        // Error".
                        writer.WriteLine("{0} {1} {2}", iProtocol, iStatusCode, iReasonPhrase);
                        foreach (var pair in iHeaders)
                        {
                            foreach (var value in pair.Value)
                            {
                                writer.WriteLine("{0}: {1}", pair.Key, value);
                            }
                        }
                        writer.WriteLine();
                    }
                    // Disposing the writer flushes its text into memory; MemoryStream.ToArray
                    // still works on the closed stream.
                    headers = memory.ToArray();
                    lock (iLock)
                    {
                        if (iReady)
                        {
                            iStream.Write(headers);
                        }
                        else
                        {
                            iSendQueue.Enqueue(headers);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Closes the body stream
        /// </summary>
        public void StreamClose()
        {
            Close();
        }

        /// <summary>
        /// Flushes the body stream
        /// </summary>
        public void StreamFlush()
        {
            iStream.Flush();
        }

        /// <summary>
        /// Writes to the body stream
        /// </summary>
        /// <param name="aBuffer">Data buffer</param>
        /// <param name="aOffset">Offset into the buffer</param>
        /// <param name="aBytes">Number of bytes to write</param>
        public void StreamWrite(byte[] aBuffer, int aOffset, int aBytes)
        {
            // The first body write sends the headers, so header changes after it are ignored.
            WriteHeaders();
            lock (iLock)
            {
                if (iReady)
                {
                    iStream.Write(aBuffer, aOffset, aBytes);
                }
                else
                {
                    // Copied because queued bytes are written later, after the caller may have
                    // changed its buffer.
                    var buffer = new byte[aBytes];
                    Array.Copy(aBuffer, aOffset, buffer, 0, aBytes);
                    iSendQueue.Enqueue(buffer);
                }
            }
        }

        #region IHttpTxHandler Members
        /// <summary>
        /// Gets and sets the HTTP status code
        /// </summary>
        public int StatusCode
        {
            get
            {
                return iStatusCode;
            }
            set
            {
                iStatusCode = value;
                iReasonPhrase = GetReasonPhrase(value);
            }
        }

        /// <summary>
        /// Gets and sets the HTTP reason phrase
        /// </summary>
        public string ReasonPhrase
        {
            get
            {
                return iReasonPhrase;
            }
            set
            {
                iReasonPhrase = value;
            }
        }

        /// <summary>
        /// Gets and sets the HTTP protocol string
        /// </summary>
        public string Protocol
        {
            get
            {
                return iProtocol;
            }
            set
            {
                iProtocol = value;
            }
        }

        /// <summary>
        /// Gets and sets the HTTP response headers
        /// </summary>
        public IDictionary<string, string[]> Headers
        {
            get { return iHeaders; }
        }

        /// <summary>
        /// Gets the body stream
        /// </summary>
        public Stream Stream
        {
            get { return iAdapter; }
        }
        #endregion

        #region Closeable members
        /// <summary>
        /// Subscribes a handler to the close of the current HTTP transaction
        /// </summary>
        /// <param name="aCallback">Event handler</param>
        public void Join(Action aCallback)
        {
            lock (iLock)
            {
                // Both flags are needed: a closed response still waiting on its predecessor has
                // not reached the wire, so the next response must keep waiting.
                if (iClosed && iReady)
                {
                    aCallback();
                }
                else
                {
                    iCallbacks.Add(aCallback);
                }
            }
        }

        /// <summary>
        /// Closes the HTTP transaction
        /// </summary>
        public void Close()
        {
            lock (iLock)
            {
                // A second Close does nothing.
                if (iClosed) return;
            }

            // Header write errors are ignored so the response still counts as closed and the
            // responses chained after it can continue.
            try { WriteHeaders(); }
            catch { }
            
            lock (iLock)
            {
                iClosed = true;
                // If not ready, PreviousComplete runs these callbacks once the previous response
                // finishes.
                if (iReady)
                {
                    foreach (var callback in iCallbacks)
                    {
                        callback();
                    }
                }
            }
        }
        #endregion
    }
}
