/*
 * Fetches the campaign feed as JSON and deserializes it into a NewsFeed with Newtonsoft. Each
 * request address is the base uri plus locale and version query parameters. One HttpClient is
 * created per endpoint with caching turned off and is disposed together with the endpoint. Two
 * static helpers build the default feed address from a lowercased app name, one for debug and one
 * for release.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;
using CyreTro.Os.App.HttpClients;

namespace cyneLix
{
    /// <summary>
    /// Downloads campaign data from news feed for Apps
    /// </summary>
    public class NewsfeedEndpoint : INewsfeedEndpoint
    {
        private readonly string uri;
        private readonly HttpClient httpClient;

        public NewsfeedEndpoint(string uri, IHttpClientFactory httpClientFactory)
        {
            this.uri = uri;

            this.httpClient = httpClientFactory.CreateClient(new[] { Configurators.NoCache });
            // Sends a no-cache header on every request so that each poll asks for a fresh copy
            // rather than a cached one.
            this.httpClient.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue() { NoCache = true };
        }

        public Task<NewsFeed> DownloadJson(string locale, uint version, CancellationToken cancellationToken)
        {
            // For base uri u, locale "en-US" and version 3 this gives "u?locale=en-US&version=3";
            // the locale is inserted as is, without URL encoding.
            var firmwareFeedRequest = string.Format("{0}?locale={1}&version={2}", uri, locale, version);
            // The task is returned without awaiting, so HTTP, parse and cancellation failures
            // reach the caller only through the task's state.
            var downloadNewsFeedJsonTask = this.httpClient.GetObjectFrom<NewsFeed>(firmwareFeedRequest, cancellationToken, HttpClientExtensions.NewtonsoftDeserializeJson<NewsFeed>, null);

            return downloadNewsFeedJsonTask;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.httpClient.Dispose();
            }
        }

        /// <summary>
        /// The app name is lowercased with the invariant culture before it is placed in the beta
        /// host path.
        /// </summary>
        public static string DefaultFeedLocationDebug(string appName)
        {
            return string.Format("https://beta-cloud.newsfeed.example/applications/{0}/notifications/feed.json", appName.ToLowerInvariant());
        }

        public static string DefaultFeedLocationRelease(string appName)
        {
            return string.Format("https://cloud.newsfeed.example/applications/{0}/notifications/feed.json", appName.ToLowerInvariant());
        }
    }
}
