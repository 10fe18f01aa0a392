/*
 * Configures HttpClient instances for the service and signs each outgoing request with a
 * hash-based Authorization header. The header is built from the secret, device id, user agent,
 * client IP and current time. ConfigureClient is applied to a client first, SignRequest then runs
 * on each request, and ProcessRequest inspects each response. Two pieces of mutable state tie
 * these together: a clock offset read from the response Date header and a client IP read from a
 * 403 response. Both feed into later signatures until Reset clears them, and a 403 result tells
 * the caller to retry so the next signature uses the learned values.
 */
using Airable.V2;

using CyreTro.Os.App;

using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Airable.V2
{
    public class AirableHttpClientContextV2 : IAirableHttpClientContext
    {
        public AirableHttpClientContextV2(string baseUri, string secret, AirableDeviceDescription deviceDescription)
        {
            this.baseUri = baseUri;
            this.secret = secret;
            this.deviceDescription = deviceDescription;

            // The user agent is built once here because it is both sent as a header and mixed into
            // every signature, and the two must match.
            this.userAgent = MakeUserAgent(deviceDescription);
        }

        #region IAirableHttpClientContext properties

        public string DeviceId => this.deviceDescription.DeviceId;

        #endregion

        public void ConfigureClient(HttpClient client)
        {
            client.BaseAddress = new Uri(this.baseUri);

            client.Timeout = TimeSpan.FromSeconds(10);

            // TryAddWithoutValidation adds the parenthesised, quoted user-agent text as is,
            // without header parsing; the same string goes into the signature.
            client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", this.userAgent);

            client.DefaultRequestHeaders.AcceptEncoding.Add(new System.Net.Http.Headers.StringWithQualityHeaderValue("gzip"));
            client.DefaultRequestHeaders.AcceptEncoding.Add(new System.Net.Http.Headers.StringWithQualityHeaderValue("deflate"));
            client.DefaultRequestHeaders.AcceptLanguage.Add(new System.Net.Http.Headers.StringWithQualityHeaderValue("en-GB"));
        }

        public Task<HttpRequestMessage> SignRequest(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The signing time is local UTC unless a learned server offset exceeds 3 seconds
            // either way. For example, an offset of +5 s signs with now plus 5 s, while +2 s is
            // ignored.
            DateTime utcNow = DateTime.UtcNow;
            DateTime time = utcNow;
            if (this.timeDifference != null)
            {
                if (Math.Abs(this.timeDifference.Value.TotalSeconds) > 3)
                {
                    time = (utcNow + this.timeDifference.Value);
                }
            }
            // The "R" format gives the RFC 1123 form that the rfc7231CurrentTime parameter of the
            // signature expects.
            string currentTime = time.ToString("R");

            // Request details are the method, a space and the absolute request URL. A relative URI
            // gets the base URI prepended, with a '/' inserted only if neither side has one, so
            // base "B" and URI "items" become "GET B/items".
            StringBuilder detailsBuilder = new StringBuilder(1024);
            detailsBuilder.Append(request.Method.Method);
            detailsBuilder.Append(' ');
            string originalUri = request.RequestUri?.OriginalString ?? string.Empty;
            string baseUrl = baseUri.ToString();
            bool hasBaseUrl = originalUri.StartsWith(baseUrl);
            if (!hasBaseUrl)
            {
                detailsBuilder.Append(baseUrl);
                if (!baseUrl.EndsWith(@"/") && !originalUri.StartsWith(@"/"))
                {
                    detailsBuilder.Append('/');
                }
            }
            detailsBuilder.Append(originalUri);

            // ipAddress is null until a 403 response supplies X-Client-Ip, and StringBuilder
            // appends nothing for null, so that signature field is empty.
            string signature = GenerateRequestSignature(this.secret, this.DeviceId, this.userAgent, this.ipAddress, currentTime, detailsBuilder.ToString());

            // The header value is Base64 of the UTF-8 text "deviceId:signature", with no scheme
            // prefix.
            string authorization = Convert.ToBase64String(Encoding.UTF8.GetBytes(this.DeviceId + ":" + signature));

            request.Headers.TryAddWithoutValidation("Authorization", authorization);

            return Task.FromResult(request);
        }

        /// <summary>
        /// Returns Success only for 200. Any other code also refreshes the clock offset when the
        /// response has a Date header, and a 403 additionally picks up the client IP the server
        /// reports before asking for a retry.
        /// </summary>
        public EAirableRequestResult ProcessRequest(System.Net.Http.Headers.HttpResponseHeaders headers, HttpStatusCode code, IAirableObject resultingObject)
        {
            if (code == HttpStatusCode.OK)
            {
                return EAirableRequestResult.Success;
            }

            if (headers.Date.HasValue)
            {
                var serviceTime = headers.Date.Value;
                var ourTime = DateTime.UtcNow;
                // The offset is server time minus local time, so a positive value means the server
                // clock is ahead; SignRequest adds it.
                this.timeDifference = serviceTime - ourTime;
            }

            // Must handle being forcibly logged out by the backend here
            if (code == HttpStatusCode.Forbidden)
            {
                // Only the first X-Client-Ip value is kept; if the header is absent, the previous
                // IP stays.
                if (headers.TryGetValues("X-Client-Ip", out var newValues))
                {
                    this.ipAddress = newValues.FirstOrDefault();
                }
                return EAirableRequestResult.RetryAfterAuthenticationError;
            }

            return EAirableRequestResult.Error;
        }

        /// <summary>
        /// Forgets the learned IP and clock offset, so the next signature uses local time and an
        /// empty IP field.
        /// </summary>
        public void Reset()
        {
            this.ipAddress = null;
            this.timeDifference = null;
        }

        private static string MakeUserAgent(AirableDeviceDescription deviceDescription)
        {
            StringBuilder builder = new StringBuilder(1024);
            builder.Append("Peldevio(hw=\"Peldevio DS\")");
            builder.Append(' ');
            builder.Append("+Companion(app=\"" + deviceDescription.AppVersion + "\"; os=\"" + deviceDescription.DeviceOS + "/" + deviceDescription.DeviceOSVersion + "\")");

            return builder.ToString();
        }

        /// <summary>
        /// The signature is a nested hash. First comes the string form of Hash.Create over
        /// "secret;deviceId", then a hash of that digest joined by ';' with device id, user agent,
        /// IP, time and request details. Changing the order or any part yields a different
        /// signature.
        /// </summary>
        private static string GenerateRequestSignature(string apiSecret, string deviceId, string userAgent, string ipAddress, string rfc7231CurrentTime, string requestDetails)
        {
            string apiSecretAndDeviceId = Hash.Create(apiSecret + ";" + deviceId).ToString();

            StringBuilder dataToHashBuilder = new StringBuilder(1024);
            dataToHashBuilder.Append(apiSecretAndDeviceId);
            dataToHashBuilder.Append(';');
            dataToHashBuilder.Append(deviceId);
            dataToHashBuilder.Append(';');
            dataToHashBuilder.Append(userAgent);
            dataToHashBuilder.Append(';');
            dataToHashBuilder.Append(ipAddress);
            dataToHashBuilder.Append(';');
            dataToHashBuilder.Append(rfc7231CurrentTime);
            dataToHashBuilder.Append(';');
            dataToHashBuilder.Append(requestDetails);

            return Hash.Create(dataToHashBuilder.ToString()).ToString();
        }

        private readonly string baseUri;
        private readonly string secret;
        private readonly string userAgent;
        private readonly AirableDeviceDescription deviceDescription;
        /// <summary>
        /// Client IP reported by the server in a 403 response; it is part of every signature until
        /// Reset.
        /// </summary>
        private string ipAddress;
        /// <summary>
        /// Server-minus-local clock offset taken from the last non-200 response that carried a Date
        /// header; null until then.
        /// </summary>
        private TimeSpan? timeDifference;
    }
}
