/*
 * Holds the HttpClient, bearer token and optional base URL that ServiceBase reads; every value is
 * set only at construction.
 */
using System.Net.Http;

namespace CyreTro.Os.JalleNex.Services
{
    public class ServiceConfiguration
    {
        public ServiceConfiguration(HttpClient httpClient, string bearerToken)
        {
            BearerToken = bearerToken;
            HttpClient = httpClient;
        }
        /// <summary>
        /// Runs the two-argument constructor first and then sets BaseUrl; the shorter constructor
        /// leaves BaseUrl null.
        /// </summary>
        public ServiceConfiguration(HttpClient httpClient, string bearerToken, string baseUrl): this(httpClient, bearerToken)
        {
            BaseUrl = baseUrl;
        }
        public string BaseUrl { get; private set; }
        public string BearerToken { get; private set; }
        public HttpClient HttpClient { get; private set; }
    }
}
