/*
 * Sends one GET to the account service's auth call, with partner id, username and password escaped
 * into the query, on its own HttpClient aimed at the default directory host with a 30-second
 * timeout. The continuation turns the outcome into a boolean: a fault is logged and gives false, a
 * cancellation or timeout gives false, and otherwise the HTTP status decides. The cancellation
 * source ties verifications still in flight to Dispose.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using meldaTo;
using CyreTro.Os.App.HttpClients;

namespace CyreTro.TuneIn.MediaEndpoint
{
    /// <summary>
    /// Checks a TuneIn username and password with one call to the account service. Verify only reports
    /// success or failure and never throws for a failed or timed-out request.
    /// </summary>
    public class TuneInCredentialsVerifier : ICredentialsVerifier, IDisposable
    {
        private const string kVerificationApi = "Account.ashx";
        private readonly ILog log;
        private readonly string partnerId;
        private readonly HttpClient httpClient;
        private readonly CancellationTokenSource cancellationTokenSource;

        public TuneInCredentialsVerifier(IHttpClientFactory httpClientFactory, string partnerId, ILog log)
        {
            this.log = log;
            this.partnerId = partnerId;
            this.cancellationTokenSource = new CancellationTokenSource();
            this.httpClient = httpClientFactory.CreateClient();
            this.httpClient.Timeout = TimeSpan.FromSeconds(30.0);
            // Uses the constant rather than session options, so a custom base URI given to a
            // TuneIn session does not change where credentials are checked.
            this.httpClient.BaseAddress = new Uri(TuneInSessionOptions.kDefaultBaseUri);
        }

        public Task<bool> Verify(string username, string password)
        {
            // EscapeDataString keeps characters such as & or = in a username or password from
            // splitting the query into extra parameters.
            var query = $"{kVerificationApi}?c=auth&render=json&partnerId={Uri.EscapeDataString(partnerId)}&username={Uri.EscapeDataString(username)}&password={Uri.EscapeDataString(password)}";
            // ResponseHeadersRead lets the task complete once headers arrive; only the status code
            // is read, so the body is not buffered before the response is disposed.
            return this.httpClient.GetAsync(query, HttpCompletionOption.ResponseHeadersRead, this.cancellationTokenSource.Token)
                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        this.log.With(nameof(TuneInCredentialsVerifier), nameof(Verify)).Write("Failed to verify TuneIn credentials", t.Exception.GetBaseException());
                    }
                    if (t.IsCanceled || t.IsFaulted)
                    {
                        return false;
                    }
                    // t.Result is read only after both failure cases have returned, so it cannot
                    // rethrow here; disposing the response releases its connection.
                    using (var response = t.Result)
                    {
                        return response.IsSuccessStatusCode;
                    }
                }, this.cancellationTokenSource.Token);
        }

        public void Dispose()
        {
            this.cancellationTokenSource.Cancel();
            this.cancellationTokenSource.Dispose();
            this.httpClient.CancelPendingRequests();
            this.httpClient.Dispose();
        }
    }
}
