/*
 * A response that keeps its body as a stream plus an ETag, on top of the base class's status and
 * reason.
 */
using System.IO;
using System.Net;
using System.Net.Http.Headers;

namespace CyreTro.MediaEndpoint.Support
{
    internal class RawRestResponse : RestResponse, IRawRestResponse
    {
        /// <summary>
        /// The tag is null when the headers are null or have no ETag, and then this constructor
        /// hands off to the string overload.
        /// </summary>
        public RawRestResponse(HttpStatusCode statusCode, string reasonPhrase, HttpResponseHeaders headers,
            Stream body) : this(statusCode, reasonPhrase, headers?.ETag?.Tag, body)
        {
        }

        public RawRestResponse(HttpStatusCode statusCode, string reasonPhrase, string eTag,
            Stream body) : base(statusCode, reasonPhrase)
        {
            Body = body;
            ETag = eTag;
        }

        #region Implementation of IRawRestResponse

        public string ETag { get; }
        public Stream Body { get; }

        #endregion

    }
}
