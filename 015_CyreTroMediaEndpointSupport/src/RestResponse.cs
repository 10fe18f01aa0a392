/*
 * Holds a REST reply's status and reason, with a success test based on status alone. The generic
 * form adds deserialized data and an ETag taken from the headers when they have one.
 */
using System.Net;
using System.Net.Http.Headers;

namespace CyreTro.MediaEndpoint.Support
{
    internal class RestResponse : IRestResponse
    {
        public RestResponse(HttpStatusCode statusCode, string reasonPhrase)
        {
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
        }

        #region Implementation of IRestResponse

        /// <summary>
        /// Only the 2xx range counts as success. For example, 200 and 204 are true, while 304 and
        /// 404 are false.
        /// </summary>
        public bool WasSuccess => StatusCode >= HttpStatusCode.OK && StatusCode < HttpStatusCode.MultipleChoices;

        public string ReasonPhrase { get; }

        public HttpStatusCode StatusCode { get; }

        #endregion
    }

    internal class RestResponse<T> : RestResponse, IRestResponse<T>
    {
        /// <summary>
        /// The ETag is null when the headers are null or have no ETag, and then this constructor
        /// hands off to the string overload.
        /// </summary>
        public RestResponse(HttpStatusCode statusCode, string reasonPhrase, HttpResponseHeaders headers, T data)
            : this(statusCode, reasonPhrase, headers?.ETag?.Tag, data)
        {
        }

        public RestResponse(HttpStatusCode statusCode, string reasonPhrase, string eTag, T data)
            : base(statusCode, reasonPhrase)
        {
            ETag = eTag;
            Data = data;
        }

        #region Implementation of IRestResponse<out T>

        public string ETag { get; }

        public T Data { get; }

        #endregion
    }
}
