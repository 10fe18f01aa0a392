using System.Net;

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// WasSuccess is derived from StatusCode, so both must agree; ReasonPhrase may be absent when
    /// the server gives none.
    /// </summary>
    public interface IRestResponse
    {
        /// <summary>
        /// Indicates by the <see cref="HttpStatusCode"/> whether the request was successful.
        /// </summary>
        bool WasSuccess
        {
            get;
        }

        /// <summary>
        /// Gets the reason of a failed request when provided by the server.
        /// </summary>
        string ReasonPhrase
        {
            get;
        }

        /// <summary>
        /// Gets the status of the request.
        /// </summary>
        HttpStatusCode StatusCode
        {
            get;
        }
    }
}
