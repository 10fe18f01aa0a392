/*
 * Sends HTTP requests, signs each one through an IAirableHttpClientContext, and turns the JSON
 * reply into an IAirableObject via the supplied deserializer. A call goes from Get or Post through
 * BuildRequest to MakeRequest. MakeRequest signs and sends the request, reads a possibly
 * compressed body, and lets the context judge the reply as success, error, or one retry after an
 * authentication failure. Non-success replies yield null rather than an exception. The context
 * configures the HttpClient at construction, and this class cancels and disposes it.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using Environment = System.Environment;

namespace Airable
{
    public class AirableHttpClient : IDisposable
    {
        public const string kStagingBaseUrl = "https://meta.airable.io";
        public const string kProductionBaseUrl = "https://PRODUCTION_ID.airable.io";
        public const string kStagingBaseUrlV2 = "https://0000000000.airable.io";
        public const string kProductionBaseUrlV2 = "https://PRODUCTION_V2_ID.airable.io";

        private readonly HttpClient client;
        private readonly IAirableHttpClientContext context;
        private readonly IAirableObjectDeserializer objectDeserializer;

        /// <summary>
        /// The context must be non-null, and it configures the client once here, before any request
        /// is sent.
        /// </summary>
        public AirableHttpClient(HttpClient client, IAirableHttpClientContext context, IAirableObjectDeserializer objectDeserializer)
        {
            Do.Assert(context != null);
            this.client = client;
            this.context = context;
            this.objectDeserializer = objectDeserializer;
            context.ConfigureClient(client);
        }

        public string DeviceId => this.context.DeviceId;

        /// <summary>
        /// Only the context is reset; the HttpClient and the configuration applied at construction
        /// stay as they are.
        /// </summary>
        public void Reset()
        {
            this.context.Reset();
        }

        public Task<IAirableObject> Get(string url, CancellationToken cancellationToken)
        {
            return MakeRequest(EMethod.Get, url, cancellationToken);
        }

        public Task<IAirableObject> Post(string url, CancellationToken cancellationToken)
        {
            return this.MakeRequest(EMethod.Post, url, cancellationToken);
        }

        private Task<IAirableObject> MakeRequest(EMethod method, string url, CancellationToken cancellationToken)
        {
            HttpRequestMessage unsigned = BuildRequest(method, url);
            return MakeRequest(unsigned, cancellationToken);
        }

        /// <summary>
        /// The status is checked before parsing, so a non-success reply reaches ProcessRequest with
        /// a null object instead of throwing.
        /// </summary>
        public async Task<IAirableObject> MakeRequest(HttpRequestMessage unsignedRequest, CancellationToken cancellationToken)
        {
            using (var request = await context.SignRequest(unsignedRequest, cancellationToken))
            using (var response = await client.SendAsync(request, cancellationToken))
            using (var responseStream = await GetResponseStream(response))
            {
                IAirableObject airableObject = ParseAirableObject(responseStream);
                // The context decides from the headers, status and parsed object; any value
                // outside the three handled cases throws.
                EAirableRequestResult result = context.ProcessRequest(response.Headers, response.StatusCode, airableObject);
                switch (result)
                {
                    case EAirableRequestResult.Success:
                    {
                        return airableObject;
                    }
                    case EAirableRequestResult.RetryAfterAuthenticationError:
                    {
                        // We need to retry the request (just once) after an authentication error.
                        // For example, after a 401, rebuild the authentication header and retry the request.
                        using (var unsignedRequestAttempt2 = BuildRequest(request))
                        using (var requestAttempt2 = await context.SignRequest(unsignedRequestAttempt2, cancellationToken))
                        using (var responseAttempt2 = await client.SendAsync(requestAttempt2, cancellationToken))
                        using (var responseStreamAttempt2 = await GetResponseStream(responseAttempt2))
                        {
                            return ParseAirableObject(responseStreamAttempt2);
                        }
                    }
                    case EAirableRequestResult.Error:
                    {
                        return null;
                    }
                    default:
                        throw new Exception("Invalid response state returned by context");
                }
            }
        }

        /// <summary>
        /// Copies only the method and URI; headers and content of the existing request are not
        /// carried over.
        /// </summary>
        private static HttpRequestMessage BuildRequest(HttpRequestMessage existingRequest)
        {
            return new HttpRequestMessage(existingRequest.Method, existingRequest.RequestUri);
        }

        /// <summary>
        /// Maps the method enum onto HttpMethod. PATCH is built from its name, and an unknown value
        /// throws NotImplementedException.
        /// </summary>
        private static HttpRequestMessage BuildRequest(EMethod method, string uri)
        {
            HttpMethod httpMethod;
            switch (method)
            {
                case EMethod.Get:
                {
                    httpMethod = HttpMethod.Get;
                    break;
                }
                case EMethod.Post:
                {
                    httpMethod = HttpMethod.Post;
                    break;
                }
                case EMethod.Put:
                {
                    httpMethod = HttpMethod.Put;
                    break;
                }
                case EMethod.Delete:
                {
                    httpMethod = HttpMethod.Delete;
                    break;
                }
                case EMethod.Patch:
                {
                    httpMethod = new HttpMethod("PATCH");
                    break;
                }
                default:
                {
                    throw new NotImplementedException("Unknown HTTP request method");
                }
            }
            return new HttpRequestMessage(httpMethod, uri);
        }

        private async Task<Stream> GetResponseStream(HttpResponseMessage response)
        {
            // A null here makes ParseAirableObject return null, so failed or empty replies never
            // reach the JSON reader.
            if (response == null || !response.IsSuccessStatusCode || response.Content == null)
            {
                return null;
            }

            Stream stream = await response.Content.ReadAsStreamAsync();

            var contentEncodingHeader = response.Content.Headers?.ContentEncoding;
            if (contentEncodingHeader != null && contentEncodingHeader.Count > 0)
            {
                // Compares the read stream's length with the declared Content-Length, or 0 when
                // none is given. With Content-Length 500 and 1200 bytes read, the body is taken as
                // already decoded. With no Content-Length, any non-empty body is returned as is.
                if (stream.Length > (response.Content.Headers?.ContentLength ?? 0))
                {
                    // Assume the content isn't really compressed
                    return stream;
                }

                // gzip is tested before deflate, and any other encoding falls through to the raw
                // stream.
                if (contentEncodingHeader.Contains("gzip"))
                {
                    return new GZipStream(stream, CompressionMode.Decompress);
                }

                if (contentEncodingHeader.Contains("deflate"))
                {
                    return new DeflateStream(stream, CompressionMode.Decompress);
                }
            }

            return stream;
        }

        private IAirableObject ParseAirableObject(Stream responseStream)
        {
            if (responseStream == null)
            {
                return null;
            }

            // Takes ownership of the stream and disposes it. JObject.Load throws if the body is
            // not a JSON object, and that exception faults the task returned by MakeRequest.
            using (Stream stream = responseStream)
            using (var streamReader = new StreamReader(stream))
            using (var jsonReader = new JsonTextReader(streamReader))
            {
                var response = JObject.Load(jsonReader);
                return this.objectDeserializer.LoadFromJson(response);
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Pending requests are cancelled before the owned HttpClient is disposed, so sends still
        /// in flight end with cancellation.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.client.CancelPendingRequests();
                this.client.Dispose();
            }
        }
    }
}
