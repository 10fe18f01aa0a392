/*
 * Fetches the signed-in user's profile with a bearer token and deserialises it into
 * UserInfoResponse. The public GetUserInfo seeds a private recursive overload with the starting
 * counter and delay. Each failure other than 401 or 403 waits, grows the delay, reports to Sentry
 * and calls the overload again. Once the retry limit is passed, the overload throws
 * EndpointException.
 */
namespace CyreTro.Os.JalleNex.Authentication
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using Sentry;
    using ohApp = CyreTro.Os.App;

    /// <summary>
    /// Keys such as list-associations are not valid C# names, which is why each property has an
    /// explicit PropertyName; keys missing from the JSON leave strings null and bools false.
    /// </summary>
    public sealed class UserInfoResponse
    {
        [JsonProperty(PropertyName = "sub")]
        public string Sub { get; set; }

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }

        [JsonProperty(PropertyName = "associate")]
        public bool CanAssociate { get; set; }

        [JsonProperty(PropertyName = "disassociate")]
        public bool CanDisassociate { get; set; }

        [JsonProperty(PropertyName = "list-associations")]
        public bool CanListAssociations { get; set; }
        
        [JsonProperty(PropertyName = "employee")]
        public string EmployeeDetails { get; set; }
    }

    /// <summary>
    /// Fetches user info and retries failed requests with growing delays. Every call starts its
    /// own retry counter and delay from the initial values held in the instance fields.
    /// </summary>
    public class UserInfoEndpoint : IUserInfoEndpoint
    {
        private readonly meldaTo.ILog log;
        private readonly Uri endpoint;
        private readonly ohApp.HttpClients.IHttpClientFactory httpClientFactory;
        
        /// <summary>
        /// These fields are never written: the private overload's parameters of the same names
        /// shadow them, so each public call starts again from 0 retries and 1000 ms.
        /// </summary>
        private uint numberOfRetriesPerformed = 0;
        private double currentDelayTimeMs = 1000.0;

        public UserInfoEndpoint(Uri endpoint, ohApp.HttpClients.IHttpClientFactory httpClientFactory, meldaTo.ILog log)
        {
            this.endpoint = endpoint;
            this.log = log;
            this.httpClientFactory = httpClientFactory;
        }

        public Task<UserInfoResponse> GetUserInfo(string bearerToken, CancellationToken cancellationToken)
        {
            return this.GetUserInfo(bearerToken, cancellationToken, this.numberOfRetriesPerformed, this.currentDelayTimeMs);
        }

        /// <summary>
        /// Counter and delay travel as parameters, so concurrent calls on one instance never share
        /// retry state.
        /// </summary>
        private async Task<UserInfoResponse> GetUserInfo(string bearerToken, CancellationToken cancellationToken, uint numberOfRetriesPerformed, double currentDelayTimeMs)
        {
            var client = this.httpClientFactory.CreateClient();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // Both headers are set as the client's defaults, so they apply to the single GET
            // below.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);

            this.log.With("UserInfoEndpoint", "GetUserInfo").Write($"Request: {this.endpoint}");
            
            var response = await client.GetAsync(this.endpoint, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            using (var stream = await response.Content.ReadAsStreamAsync())
            {
                cancellationToken.ThrowIfCancellationRequested();

                using (var reader = new StreamReader(stream))
                {
                    var result = reader.ReadToEnd();

                    this.log.With("UserInfoEndpoint", "GetUserInfo").Write($"Response {response.StatusCode}");

                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<UserInfoResponse>(result);
                    }

                    // 401 and 403 skip the retry loop and fail at once.
                    if (response.StatusCode == HttpStatusCode.Forbidden || response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        throw new InvalidTokenException();
                    }
                    
                    // Retry with progressively longer delays; once the retries are
                    // exhausted, give up and throw.
                    if (numberOfRetriesPerformed <= 5)
                    {
                        // If cancellation is requested during the wait, the chain ends with a
                        // TaskCanceledException instead of another request.
                        await Task.Delay(TimeSpan.FromMilliseconds(currentDelayTimeMs), cancellationToken);

                        ++numberOfRetriesPerformed;
                        currentDelayTimeMs *= 2.5;

                        // Each retry is reported to Sentry at Info level after the wait; the
                        // message carries only the status code.
                        SentrySdk.CaptureMessage($"Failed to retrieve user info. Response code: {response.StatusCode}", SentryLevel.Info);

                        // Each retry nests one more awaited call; the result or exception of the
                        // deepest call propagates back out unchanged.
                        return await this.GetUserInfo(bearerToken, cancellationToken, numberOfRetriesPerformed, currentDelayTimeMs);
                    }

                    throw new EndpointException(
                    $"Failed to retrieve user info. Response code: {response.StatusCode} - exhausted retries",
                    response);
                }
            }
        }
    }
}
