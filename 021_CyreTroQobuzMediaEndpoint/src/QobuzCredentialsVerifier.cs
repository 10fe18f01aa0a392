/*
 * Checks a username and password against the Qobuz login API and treats any success status code as
 * valid credentials. The constructor sets up one HttpClient with a 30-second timeout and the API
 * base address, and every Verify call shares that client and a single cancellation source. Dispose
 * cancels the source and any pending requests before releasing both.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using meldaTo;
using CyreTro.Os.App;
using CyreTro.Os.App.HttpClients;

namespace CyreTro.Qobuz.MediaEndpoint
{
    public class QobuzCredentialsVerifier : ICredentialsVerifier, IDisposable
    {
        private const string kVerificationMethod = "user/login";
        private const string kBaseUri = "https://www.qobuz.com/api.json/0.2/";
        private readonly ILog log;
        private readonly string appId;
        private readonly HttpClient httpClient;
        private readonly CancellationTokenSource cancellationTokenSource;

        public QobuzCredentialsVerifier(IHttpClientFactory httpClientFactory, string appId, ILog log)
        {
            this.log = log;
            this.appId = appId;
            this.cancellationTokenSource = new CancellationTokenSource();
            this.httpClient = httpClientFactory.CreateClient();
            this.httpClient.Timeout = TimeSpan.FromSeconds(30.0);
            this.httpClient.BaseAddress = new Uri(kBaseUri);
        }

        public Task<bool> Verify(string username, string password)
        {
            var escapedUsername = Uri.EscapeDataString(username);
            // The password is sent only as the string form of Hash.Create's result, never as
            // entered, while the username is URL-escaped.
            var hashedPassword = Hash.Create(password).ToString();
            var query = $"{kVerificationMethod}?app_id={this.appId}&username={escapedUsername}&password={hashedPassword}";

            // ResponseHeadersRead lets the task finish once headers arrive, since only the status
            // is needed; passing the shared token to ContinueWith means a disposed verifier yields
            // a cancelled task instead of false.
            return this.httpClient.GetAsync(query, HttpCompletionOption.ResponseHeadersRead, this.cancellationTokenSource.Token)
                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        this.log.With(nameof(QobuzCredentialsVerifier), nameof(Verify)).Write("Failed to verify Qobuz credentials", t.Exception.GetBaseException());
                    }
                    // Faults are logged but cancellations, such as a timeout, are not; both end as
                    // false rather than an exception.
                    if (t.IsCanceled || t.IsFaulted)
                    {
                        return false;
                    }

                    // The body is never read, so disposing the response frees its connection.
                    using (var response = t.Result)
                    {
                        return response.IsSuccessStatusCode;
                    }
                }, cancellationTokenSource.Token);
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
                // Cancelling first lets waiting continuations end before the source is disposed.
                this.cancellationTokenSource.Cancel();
                this.cancellationTokenSource.Dispose();
                this.httpClient.CancelPendingRequests();
                this.httpClient.Dispose();
            }
        }
    }
}
