/*
 * Holds one parsed request: its request-line parts, the headers collected by the parser, and a
 * body stream sized from Content-Length. Open must run after all AddHeader calls, since it reads
 * Content-Length to build the body adapter. Closing runs the callbacks registered with Join once.
 * The adapter triggers the close when the body is fully read or drained, and the session processor
 * uses it to start reading the next request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using CyreTro.Tcp;

using System.Diagnostics.CodeAnalysis;

namespace CyreTro.Http
{
    internal class HttpRx
        : IHttpRx, IHttpRxStream
    {
        private readonly string iMethod;
        private readonly string iPath;
        private readonly string iQuery;
        private readonly string iProtocol;
        private readonly ITcpStream iStream;
        /// <summary>
        /// Keys compare case-insensitively, so "content-length" and "Content-Length" share one
        /// list; repeated headers append their values.
        /// </summary>
        private readonly Dictionary<string, List<string>> iHeaderList;

        private readonly object iLock;
        private readonly List<Action> iCallbacks;
        private bool iClosed;
        private Dictionary<string, string[]> iHeaders;
        private Stream iAdapter;

        public HttpRx(
            string aMethod, string aPath, string aQuery, string aProtocol, ITcpStream aStream)
        {
            iMethod = aMethod;
            iPath = aPath;
            iQuery = aQuery;
            iProtocol = aProtocol;
            iStream = aStream;
            iHeaderList = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

            iLock = new object();
            iCallbacks = new List<Action>();
            iClosed = false;
        }

        public void Open()
        {
            // A missing or unparsable Content-Length leaves len at 0, and the adapter then closes
            // the request at once because there is no body. int.TryParse accepts the leading space
            // the parser leaves, so " 42" gives 42.
            var len = 0;
            List<string> values;
            if (iHeaderList.TryGetValue("Content-Length", out values) && values.Any())
            {
                int.TryParse(values.First(), out len);
            }
            iAdapter = new HttpRxStreamAdapter(iStream, this, len);
        }

        public void AddHeader(string aHeader, string aValue)
        {
            List<string> values;
            if (!iHeaderList.TryGetValue(aHeader, out values))
            {
                values = new List<string>();
                iHeaderList.Add(aHeader, values);
            }
            values.Add(aValue);
        }

        /// <summary>
        /// Called by the body adapter when the last body byte has been read or drained.
        /// </summary>
        public void StreamClose()
        {
            Close();
        }

        #region IHttpRx implementation
        public string Method
        {
            get { return iMethod; }
        }

        public string Path
        {
            get { return iPath; }
        }

        public string Query
        {
            get { return iQuery; }
        }

        public string Protocol
        {
            get { return iProtocol; }
        }

        public IDictionary<string, string[]> Headers
        {
            get
            {
                // Built on first access and cached, so headers added after that are not in the
                // snapshot.
                if (iHeaders == null)
                {
                    iHeaders = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
                    foreach (var pair in iHeaderList)
                    {
                        iHeaders.Add(pair.Key, pair.Value.ToArray());
                    }
                }
                return iHeaders;
            }
        }

        public Stream Stream
        {
            get { return iAdapter; }
        }

        public void Write()
        {
            // Do nothing
        }
        #endregion

        #region Closeable implementation
        /// <summary>
        /// A callback joined after close runs at once, on the caller's thread and under iLock.
        /// </summary>
        public void Join(Action aCallback)
        {
            lock (iLock)
            {
                if (iClosed)
                {
                    aCallback();
                }
                else
                {
                    iCallbacks.Add(aCallback);
                }
            }
        }

        public void Close()
        {
            lock (iLock)
            {
                // Only the first Close runs the callbacks.
                if (iClosed) return;
                iClosed = true;
            }
            foreach (var callback in iCallbacks)
            {
                callback();
            }
        }
        #endregion
    }
}
