/*
 * Wraps another IHttpRequest and forwards each request and response member to it unchanged, so an
 * HttpAdapter can stand wherever an IHttpRequest is expected. Headers, streams and the
 * cancellation token are the inner object's own instances, and the three settable members write
 * straight through, so a status set here is the status of the wrapped request. Nothing is cached,
 * so every read reflects the inner request's current state.
 */
using CyreTro.Os.App;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace CyreTro.Os
{
    public class HttpAdapter : IHttpRequest
    {
        /// <summary>
        /// The wrapped request; every member reads or writes it, and it is never replaced.
        /// </summary>
        private readonly IHttpRequest iRequest;

        public HttpAdapter(IHttpRequest aRequest)
        {
            iRequest = aRequest;
        }

        public IEnumerable<string> Path
        {
            get
            {
                return iRequest.Path;
            }
        }

        public string Version
        {
            get
            {
                return iRequest.Version;
            }
        }

        public string Method
        {
            get
            {
                return iRequest.Method;
            }
        }

        public string Scheme
        {
            get
            {
                return iRequest.Scheme;
            }
        }

        public string Query
        {
            get
            {
                return iRequest.Query;
            }
        }

        public IDictionary<string, string[]> RequestHeaders
        {
            get
            {
                return iRequest.RequestHeaders;
            }
        }

        public string RequestProtocol
        {
            get
            {
                return iRequest.RequestProtocol;
            }
        }

        public Stream RequestBody
        {
            get
            {
                return iRequest.RequestBody;
            }
        }

        /// <summary>
        /// Writes reach the inner request immediately; nothing here checks the code's range.
        /// </summary>
        public int StatusCode
        {
            get
            {
                return iRequest.StatusCode;
            }
            set
            {
                iRequest.StatusCode = value;
            }
        }

        public string ReasonPhrase
        {
            get
            {
                return iRequest.ReasonPhrase;
            }
            set
            {
                iRequest.ReasonPhrase = value;
            }
        }

        public string ResponseProtocol
        {
            get
            {
                return iRequest.ResponseProtocol;
            }
            set
            {
                iRequest.ResponseProtocol = value;
            }
        }

        /// <summary>
        /// The dictionary returned is the inner request's, so adding headers through it changes the
        /// wrapped response.
        /// </summary>
        public IDictionary<string, string[]> ResponseHeaders
        {
            get
            {
                return iRequest.ResponseHeaders;
            }
        }

        public Stream ResponseBody
        {
            get
            {
                return iRequest.ResponseBody;
            }
        }

        public CancellationToken CancellationToken
        {
            get
            {
                return iRequest.CancellationToken;
            }
        }
    }
}
