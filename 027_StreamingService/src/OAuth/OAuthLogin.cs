/*
 * Runs one OAuth login for a service through either a limited-input (device code) flow or a
 * browser redirect flow. Both flows end in CreateToken, which fetches the username, derives a
 * token id from it, builds an IOAuthToken through the factory and passes it to the onTokenCreated
 * callback. Every handler call shares one cancellation token, and active pollers are held in the
 * composite so that disposing the login also disposes them.
 */
using System;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using meldaTo;

namespace StreamingService.OAuth
{
    internal class OAuthLogin : IOAuthLogin
    {
        private readonly string serviceId;
        private readonly IOAuthTokenFactory tokenFactory;
        private readonly IOAuthLoginHandler loginHandler;
        private readonly ILog log;
        /// <summary>
        /// Holds the cancellation source and any poller that is still running, so Dispose releases
        /// them together.
        /// </summary>
        private CompositeDisposable disposables;
        private readonly CancellationTokenSource cancellationTokenSource;
        private readonly Action<IOAuthToken> onTokenCreated;

        public OAuthLogin(string serviceId, IOAuthTokenFactory tokenFactory, IOAuthLoginHandler loginHandler, ILog log, Action<IOAuthToken> onTokenCreated)
        {
            this.serviceId = serviceId;
            this.tokenFactory = tokenFactory;
            this.loginHandler = loginHandler;
            this.log = log;
            this.onTokenCreated = onTokenCreated;
            this.disposables = new CompositeDisposable();
            this.cancellationTokenSource = new CancellationTokenSource();
            this.disposables.Add(cancellationTokenSource);
        }

        public async Task<LimitedInputFlowDetails> BeginLimitedInputFlow()
        {
            // Only the request that starts the flow is awaited here. StartLifPoller is called
            // without await, so polling begins at once and the running task becomes
            // CompletionCallback, which the caller awaits to get the final token details.
            var lifResponse = await loginHandler.BeginLimitedInputFlow(cancellationTokenSource.Token);
            
            return new LimitedInputFlowDetails
            {
                Uri = lifResponse.VerificationUrl,
                CompletionCallback = StartLifPoller(lifResponse.DeviceCode),
                UserAuthCode = lifResponse.UserAuthCode
            };
        }

        private async Task<OAuthTokenDetails> StartLifPoller(string deviceCode)
        {
            // If the client disconnects while polling for their login, we want to stop the handler polling. Add it to a
            // disposable and dispose of it when the polling has stopped.
            var poller = new LifPoller(loginHandler, 1000);
            this.disposables.Add(poller);

            try
            {
                // If Poll throws, the poller is not removed here and stays in the composite until
                // this login is disposed.
                var token = await poller.Poll(deviceCode);
                
                // Done with the poller now
                this.disposables.Remove(poller);
                
                var details = await CreateToken(token);
                
                return new OAuthTokenDetails(details);
            }
            catch (Exception ex)
            {
                log.With(nameof(OAuthLogin), nameof(StartLifPoller)).Write("Lif Polling Returned with error - OAuth login not successful", ex);
                // Rethrowing passes the original exception on to whoever awaits
                // CompletionCallback.
                throw;
            }
        }
        
        public Task<string> GetLoginUrl()
        {
            return loginHandler.GetLoginUrl();
        }
        
        /// <summary>
        /// On success the code exchange starts immediately. On failure CompletionCallback is set to
        /// an already faulted task, so it is never null.
        /// </summary>
        public RedirectUrlDetails TryParseRedirectUrl(Uri uri)
        {
            if (loginHandler.TryParseRedirectUrl(uri, out var loginCode))
            {
                return new RedirectUrlDetails
                {
                    Success = true,
                    CompletionCallback = CompleteRedirectUrl(loginCode)
                };
            }
            else
            {
                return new RedirectUrlDetails
                {
                    Success = false,
                    CompletionCallback = Task.FromException<OAuthTokenDetails>(new NotSupportedException())
                };
            }
        }

        private async Task<OAuthTokenDetails> CompleteRedirectUrl(string loginCode)
        {
            try
            {
                var token = await loginHandler.GetInitialToken(loginCode, cancellationTokenSource.Token);
                var details = await CreateToken(token);
                
                return new OAuthTokenDetails(details);
            }
            catch (Exception ex)
            {
                log.With(nameof(OAuthLogin), nameof(CompleteRedirectUrl)).Write("CompleteRedirectUrl returned with error - OAuth login not successful", ex);
                throw;
            }
        }

        private async Task<IOAuthToken> CreateToken(CyreTro.MediaEndpoint.Support.OAuthToken token)
        {
            try
            {
                var username = await loginHandler.GetUsernameForToken(token.AccessToken, cancellationTokenSource.Token);
                // The id depends only on the username, so logging in again as the same user gives
                // the same token id.
                var tokenId = CyreTro.Os.App.Hash.Create(username).ToString();

                var oAuthToken = tokenFactory.Create(token, tokenId, username);

                // The callback runs before this task completes, so the new token is handed over
                // before any awaiting caller sees the details.
                this.onTokenCreated(oAuthToken);

                return oAuthToken;
            }
            catch (Exception ex)
            {
                // This catch also covers failures from the factory and the callback, not only from
                // the username fetch.
                log.With(nameof(OAuthLogin), nameof(CreateToken)).Write($"{serviceId} => AccessToken correctly fetched, but unable to obtain username. Perhaps incorrect scopes have been requested?", ex);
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
                this.disposables.Dispose();
            }
        }
    }
}
