/*
 * Runs the OAuth limited-input (device code) login for a cloud playlist service.
 * BeginLimitedInputFlow asks the login handler for a verification URL, user code and device code.
 * It then starts polling with the device code and returns at once, with the pending poll task as
 * the completion callback. When polling yields a token, the handler looks up the username, and an
 * OAuthToken is built, handed to onTokenCreated and returned. Every handler call shares one
 * cancellation token, and a CompositeDisposable owns the token source and any active poller.
 */
using System;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using meldaTo;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using StreamingService.OAuth;

namespace StreamingService.CloudPlaylist
{
    public class CloudPlaylistOAuthLogin : ICloudPlaylistOAuthLogin
    {
        private readonly string serviceId;
        private readonly IOAuthLoginHandler loginHandler;
        private readonly ILog log;
        private readonly IWatchableThread thread;

        /// <summary>
        /// Owns the cancellation source and any poller still running, so disposing this object
        /// disposes all of them together.
        /// </summary>
        private CompositeDisposable disposables;
        private readonly CancellationTokenSource cancellationTokenSource;

        private readonly Action<IOAuthToken> onTokenCreated;

        public CloudPlaylistOAuthLogin(string serviceId, IOAuthLoginHandler loginHandler, ILog log, IWatchableThread thread, Action<IOAuthToken> onTokenCreated)
        {
            this.serviceId = serviceId;
            this.thread = thread;
            this.loginHandler = loginHandler;
            this.log = log;
            this.onTokenCreated = onTokenCreated;
            this.disposables = new CompositeDisposable();

            cancellationTokenSource = new CancellationTokenSource();
            disposables.Add(cancellationTokenSource);
        }

        public async Task<CloudPlaylistLimitedInputFlowDetails> BeginLimitedInputFlow()
        {
            var response = await loginHandler.BeginLimitedInputFlow(cancellationTokenSource.Token);
            var uri = response.VerificationUrl;
            // StartLifPoller is not awaited, so this method returns as soon as the flow has begun;
            // the task it hands back completes later, or faults if polling or the username lookup
            // fails.
            var completionCallback = StartLifPoller(response.DeviceCode);

            return new CloudPlaylistLimitedInputFlowDetails
            {
                Uri = uri,
                CompletionCallback = completionCallback,
                UserAuthCode = response.UserAuthCode,
            };
        }

        private async Task<IOAuthToken> StartLifPoller(string deviceCode)
        {
            var lifPoller = new LifPoller(loginHandler, 1000);
            // Registered so that disposing this login while the user has not yet finished also
            // disposes the poller.
            disposables.Add(lifPoller);

            try
            {
                var token = await lifPoller.Poll(deviceCode);
                // CompositeDisposable.Remove also disposes the poller once it has produced a
                // token; on failure it stays registered until Dispose.
                disposables.Remove(lifPoller);
                return await CreateToken(token);
            }
            catch (Exception ex)
            {
                log.With("OAuthLogin", "StartLifPoller").Write("Lif Polling Returned with error - OAuth login not successful", ex);
                // A bare throw keeps the original exception and stack, so the completion task
                // faults with the real cause after it has been logged.
                throw;
            }
        }

        private async Task<OAuthTokenDetails> CompleteRedirectUrl(string loginCode)
        {
            try
            {
                var token = await loginHandler.GetInitialToken(loginCode, cancellationTokenSource.Token);
                var streamingServiceToken = await CreateToken(token);
                return new OAuthTokenDetails(streamingServiceToken);
            }
            catch (Exception ex)
            {
                log.With("OAuthLogin", "CompleteRedirectUrl").Write("CompleteRedirectUrl returned with error - OAuth login not successful", ex);
                throw;
            }
        }

        private async Task<IOAuthToken> CreateToken(CyreTro.MediaEndpoint.Support.OAuthToken token)
        {
            try
            {
                var username = await loginHandler.GetUsernameForToken(token.AccessToken, cancellationTokenSource.Token);
                var oauthToken = new global::StreamingService.OAuth.OAuthToken(log, thread, loginHandler, token, serviceId, Hash.Create(username).ToString(), username);
                // The callback runs synchronously before the token is returned; an exception from
                // it is caught below, logged with the username-lookup message and rethrown.
                onTokenCreated.Invoke(oauthToken);
                return oauthToken;
            }
            catch (Exception ex)
            {
                log.With("OAuthLogin", "CreateToken").Write(serviceId + " => AccessToken correctly fetched, but unable to obtain username. Perhaps incorrect scopes have been requested?", ex);
                throw;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                disposables.Dispose();
            }
        }
    }
}
