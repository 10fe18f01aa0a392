/*
 * Exchanges credentials with a token server over HTTP POST and turns the reply into a
 * RefreshTokenResponse. Both methods follow one pattern: build a form-encoded body from the stored
 * client credentials, send it to the fixed endpoint with a new client from the factory, read the
 * whole body, then map the status code to a result or to one of two exceptions. They differ only
 * in the grant type and the fields they send.
 */
namespace CyreTro.Os.JalleNex.Authentication
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using Sentry;

    using ohApp = CyreTro.Os.App;

    public class TokenEndpoint: ITokenEndpoint
    {
        private readonly meldaTo.ILog log;
        private readonly ohApp.HttpClients.IHttpClientFactory httpClientFactory;
        /// <summary>
        /// Client credentials are sent in the form body of every request, not in an Authorization
        /// header.
        /// </summary>
        private readonly string clientId;
        private readonly string clientSecret;
        private readonly string authRedirectUri;
        private readonly Uri endpoint;
        

        public TokenEndpoint(Uri endpoint, ohApp.HttpClients.IHttpClientFactory httpClientFactory, string clientId, string clientSecret, string authRedirectUri, meldaTo.ILog log)
        {
            this.endpoint = endpoint;
            this.httpClientFactory = httpClientFactory;
            this.clientId = clientId;
            this.clientSecret = clientSecret;
            this.authRedirectUri = authRedirectUri;
            this.log = log;
        }

        /// <summary>
        /// Authorization-code grant: redirect_uri is sent because OAuth 2.0 requires it to match
        /// the one used when the code was obtained.
        /// </summary>
        public async Task<RefreshTokenResponse> GetRefreshToken(string authCode, CancellationToken cancellationToken)
        {
            var client = this.httpClientFactory.CreateClient();
            var request = new HttpRequestMessage(HttpMethod.Post, this.endpoint);
            
            // FormUrlEncodedContent escapes each value, so codes or secrets containing reserved
            // characters arrive intact.
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "grant_type", "authorization_code" },
                { "client_id", this.clientId },
                { "client_secret", this.clientSecret },
                { "redirect_uri", this.authRedirectUri },
                { "code", authCode },
            });
            request.Content = content;

            // Only the endpoint and, further down, the status code are logged; the form fields,
            // including the client secret, are not.
            this.log.With("TokenServer", "GetRefreshToken").Write($"Request: {this.endpoint}");

            var response = await client.SendAsync(request, cancellationToken);
            // SendAsync can complete just as cancellation is requested; this check stops the
            // method before it reads the body.
            cancellationToken.ThrowIfCancellationRequested();

            using (var stream = await response.Content.ReadAsStreamAsync())
            {
                cancellationToken.ThrowIfCancellationRequested();

                using (var reader = new StreamReader(stream))
                {
                    // The body is read before the status is checked, so it is available for
                    // deserialising on success; on failure it is discarded and EndpointException
                    // receives the response instead.
                    var result = reader.ReadToEnd();

                    this.log.With("TokenServer", "GetRefreshToken").Write($"Response {response.StatusCode}");

                    if (response.IsSuccessStatusCode)
                    {
                        // Newtonsoft returns null for an empty body, so a success with no content
                        // yields null rather than an exception.
                        return JsonConvert.DeserializeObject<RefreshTokenResponse>(result);
                    }

                    // 401 and 403 are treated alike as a rejected credential; every other failure
                    // status, such as 400 or 500, falls through to EndpointException.
                    if (response.StatusCode == HttpStatusCode.Forbidden || response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new InvalidTokenException();
                    }

                    throw new EndpointException("TokenServer: GetRefreshToken failed.", response);
                }
            }
        }

        /// <summary>
        /// Refresh-token grant: same flow as GetRefreshToken, but it sends refresh_token instead of
        /// code and leaves out redirect_uri.
        /// </summary>
        public async Task<RefreshTokenResponse> RenewRefreshToken(string refreshToken, CancellationToken cancellationToken)
        {
            var client = this.httpClientFactory.CreateClient();
            var request = new HttpRequestMessage(HttpMethod.Post, this.endpoint);

            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "grant_type", "refresh_token" },
                { "client_id", this.clientId },
                { "client_secret", this.clientSecret },
                { "refresh_token", refreshToken },
            });
            request.Content = content;

            this.log.With("TokenServer", "RenewRefreshToken").Write($"Request: {this.endpoint}");

            var response = await client.SendAsync(request, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            using (var stream = await response.Content.ReadAsStreamAsync())
            {
                cancellationToken.ThrowIfCancellationRequested();

                using (var reader = new StreamReader(stream))
                {
                    var result = reader.ReadToEnd();

                    this.log.With("TokenServer", "RenewRefreshToken").Write($"Response {response.StatusCode}");

                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<RefreshTokenResponse>(result);
                    }

                    // A rejected refresh token also raises InvalidTokenException, which lets
                    // callers tell it apart from server errors.
                    if (response.StatusCode == HttpStatusCode.Forbidden || response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new InvalidTokenException();
                    }

                    throw new EndpointException("TokenServer: RenewRefreshToken failed.", response);
                }
            }
        }
    }
}
