/*
 * Calls the session service over HTTP to open a socket session and to renew it, given a full
 * endpoint URI and a bearer token. Connect sends a POST and Renew sends a PUT. Both get a client
 * from the injected factory, ask for the versioned session media type, send the request, and read
 * the whole body before choosing an outcome by status code. A success status is deserialized into
 * the matching response type, 401 or 403 becomes InvalidTokenException, and any other status
 * becomes EndpointException carrying the response. The two methods share only the logger and
 * client factory, so they can be called in any order.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using meldaTo;
using CyreTro.Os.App.HttpClients;
using CyreTro.Os.JalleNex.Authentication;

namespace CyreTro.Os.JalleNex.Socket
{
    public class SocketSessionsEndpoint : ISocketSessionsEndpoint
    {
        private readonly ILog log;
        private readonly IHttpClientFactory httpClientFactory;
        
        public SocketSessionsEndpoint(ILog log, IHttpClientFactory httpClientFactory)
        {
            this.log = log;
            this.httpClientFactory = httpClientFactory;
        }
        
        public async Task<SocketSessionsConnectResponse> Connect(Uri endpoint, string bearerToken, CancellationToken cancellationToken)
        {
            var httpClient = httpClientFactory.CreateClient();
            var request = new HttpRequestMessage(HttpMethod.Post, endpoint);
            var acceptHeader = new MediaTypeWithQualityHeaderValue("application/vnd.peldevio.session+json");
            // The Version=1 parameter is sent inside the Accept header value, so the server is
            // asked for version 1 of the session media type.
            acceptHeader.Parameters.Add(new NameValueHeaderValue("Version", "1"));
            httpClient.DefaultRequestHeaders.Accept.Add(acceptHeader);
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
            log.With("SocketSessionsEndpoint", "Connect").Write($"Request: {endpoint}");

            var response = await httpClient.SendAsync(request, cancellationToken);
            // Cancellation is checked again after the send completes, so a token cancelled while
            // the response was arriving stops the call before the body is read.
            cancellationToken.ThrowIfCancellationRequested();

            using (var stream = await response.Content.ReadAsStreamAsync())
            {
                cancellationToken.ThrowIfCancellationRequested();

                using (var sr = new System.IO.StreamReader(stream))
                {
                    // The body is read whatever the status, but it is only used when the status is
                    // a success.
                    var body = sr.ReadToEnd();
                
                    log.With("SocketSessionsEndpoint", "Connect").Write($"Response {response.StatusCode}");

                    if (response.IsSuccessStatusCode)
                    { 
                        return JsonConvert.DeserializeObject<SocketSessionsConnectResponse>(body);
                    }
                    else if (response.StatusCode == HttpStatusCode.Forbidden || response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // Both 403 and 401 map to this one exception, which keeps them apart from
                        // all other failures.
                        throw new InvalidTokenException();
                    }
                    else
                    {
                        // Any other non-success status, such as 404 or 500, ends here with the
                        // response attached.
                        throw new EndpointException($"SocketSessionsEndpoint: Connect failed.", response);
                    } 
                }
            }
        }

        /// <summary>
        /// Follows the same flow as Connect but uses PUT. SocketSessionsRenewResponse declares no
        /// members, so a returned value only signals that the renewal succeeded.
        /// </summary>
        public async Task<SocketSessionsRenewResponse> Renew(Uri endpoint, string bearerToken, CancellationToken cancellationToken)
        {
            var httpClient = httpClientFactory.CreateClient();
            var request = new HttpRequestMessage(HttpMethod.Put, endpoint);
            var acceptHeader = new MediaTypeWithQualityHeaderValue("application/vnd.peldevio.session+json");
            acceptHeader.Parameters.Add(new NameValueHeaderValue("Version", "1"));
            httpClient.DefaultRequestHeaders.Accept.Add(acceptHeader);
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
            log.With("SocketSessionsEndpoint", "Renew").Write($"Request: {endpoint}");

            var response = await httpClient.SendAsync(request, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            using (var stream = await response.Content.ReadAsStreamAsync())
            {
                cancellationToken.ThrowIfCancellationRequested();

                using (var sr = new System.IO.StreamReader(stream))
                {
                    var body = sr.ReadToEnd();
                    log.With("SocketSessionsEndpoint", "Renew").Write($"Response {response.StatusCode}");

                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<SocketSessionsRenewResponse>(body);
                    }
                    else if (response.StatusCode == HttpStatusCode.Forbidden || response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new InvalidTokenException();                                      
                    }
                    else
                    {
                        throw new EndpointException("SocketSessionsEndpoint: Renew failed.", response);
                    }
                }
            }
        }
    }
}
