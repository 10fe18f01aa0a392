/*
 * Holds one OAuth access and refresh token pair for a service and keeps it current. An expiry
 * timer starts a refresh after the lifetime the server reports, and GetAccessToken either returns
 * the cached access token or waits for a refresh. Refreshes run through DoRefreshToken and
 * GetNewToken, which fetch a new token and then the username before UpdateTokenDetails resets the
 * flags and rearms the timer. lockObject guards the token fields and flags. State changes are
 * posted to the watchable thread, and new refresh tokens are pushed to subscribers after the lock
 * is released.
 */
using System;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using meldaTo;

namespace StreamingService.OAuth
{
    internal class OAuthToken : IOAuthToken
    {
        private readonly object lockObject;
        private readonly ILog log;
        private readonly SafeTimer expiryTimer;
        private readonly IWatchableThread thread;
        private readonly DisposeHandler disposeHandler;
        private readonly IOAuthLoginHandler loginHandler;
        private readonly CancellationTokenSource cancellationTokenSource;
        private readonly Watchable<EOAuthTokenState> watchableTokenState;
        /// <summary>
        /// A BehaviorSubject replays the latest refresh token to each new subscriber. It starts
        /// with the initial token and emits again when the token changes or is cleared.
        /// </summary>
        private readonly BehaviorSubject<string> refreshTokenSubject;
        /// <summary>
        /// While a fetch is running, callers get this task back, so they all share one request.
        /// </summary>
        private Task currentFetchTask;

        private OAuthToken(ILog log, IWatchableThread thread, IOAuthLoginHandler loginHandler, string serviceId, string tokenId, string initialRefreshToken, string initialAccessToken, string initialUsername)
        {
            this.log = log;
            this.thread = thread;
            this.loginHandler = loginHandler;
            this.ServiceId = serviceId;
            this.TokenId = tokenId;
            this.RefreshToken = initialRefreshToken;
            this.AccessToken = initialAccessToken;
            this.Username = initialUsername;
            
            this.lockObject = new object();
            this.disposeHandler = new DisposeHandler();
            this.expiryTimer = new SafeTimer(OnTimerExpired);
            this.cancellationTokenSource = new CancellationTokenSource();
            this.watchableTokenState = new Watchable<EOAuthTokenState>(this.thread, "TokenState", EOAuthTokenState.NoToken);
            this.refreshTokenSubject = new BehaviorSubject<string>(initialRefreshToken);

            // An empty or null access token counts as expired. The persisted-details constructor
            // passes null, so that token starts expired.
            TokenExpired = String.IsNullOrEmpty(initialAccessToken);
            FetchInProgress = false;
        }

        /// <summary>
        /// Constructor used when a token is created during login.
        /// </summary>
        public OAuthToken(ILog log, IWatchableThread thread, 
                          IOAuthLoginHandler loginHandler, 
                          CyreTro.MediaEndpoint.Support.OAuthToken oAuthToken, 
                          string serviceId, string tokenId, 
                          string initialUsername) 
            : this(log, thread, loginHandler, serviceId, tokenId, oAuthToken.RefreshToken, oAuthToken.AccessToken, initialUsername)
        {
            // Cleared so that UpdateTokenState does not refresh. UpdateTokenDetails sees the same
            // refresh token it was built with, so nothing new is emitted, and it arms the timer
            // from the server expiry.
            TokenExpired = false;
            UpdateTokenDetails(oAuthToken, initialUsername);
            UpdateTokenState();
        }

        /// <summary>
        /// Constructor used when we have persisted token details.
        /// </summary>
        public OAuthToken(ILog log, IWatchableThread thread,
                          IOAuthLoginHandler loginHandler,
                          OAuthTokenDetails details)
            : this(log, thread, loginHandler, details.ServiceId, details.TokenId, details.RefreshToken, null, details.Username)
        {
            // TokenExpired is true here because no access token was passed, so this call starts a
            // refresh immediately.
            UpdateTokenState();
        }

        public IObservable<string> RefreshTokenSubject => this.refreshTokenSubject;
        public string ServiceId { get; }
        public string Username { get; private set; }
        public string TokenId { get; private set; }
        public IWatchable<EOAuthTokenState> TokenState => this.watchableTokenState;

        public string RefreshToken { get;  set;}
        public string AccessToken { get;  set;}

        private bool TokenExpired { get;  set;}
        private bool FetchInProgress {get; set;}

        public Task<string> GetAccessToken(CancellationToken cancellationToken, bool forceRefresh = false)
        {
            var currentLog = this.log.With(nameof(OAuthToken),nameof(GetAccessToken));
            
            lock (lockObject)
            {
                // Outside a forced refresh, the cached token is returned even while a timer-driven
                // refresh is running, because that refresh does not set TokenExpired.
                if (!TokenExpired && !forceRefresh)
                {
                    currentLog.Write($"{ServiceId} => Token valid, returning happily.");
                    return Task.FromResult(AccessToken);
                }
                
                if (forceRefresh)
                {
                    currentLog.Write($"{ServiceId} => Force refresh of token...");
                }
                else
                {
                    currentLog.Write($"{ServiceId} => Token has expired. Attempting to refresh...");
                }

                // The lock is re-entrant, so the nested lock in DoRefreshToken does not block.
                // ContinueWith runs whether or not the refresh faulted, and then returns whatever
                // AccessToken holds at that moment, which may be the old value.
                return DoRefreshToken()
                    .ContinueWith((_) =>
                                  {
                                      lock (lockObject)
                                      {
                                          return AccessToken;
                                      }
                                  });
            }
        }

        public Task Clear()
        {
            log.With(nameof(OAuthToken), nameof(Clear)).Write($"{ServiceId} => Token cleared.");
            lock (lockObject)
            {
                Username = string.Empty;
                AccessToken = string.Empty;
                RefreshToken = string.Empty;
                TokenExpired = true;
                expiryTimer.Cancel();
            }
            
            // The emit and the state report happen outside the lock, and subscribers receive the
            // empty refresh token.
            this.refreshTokenSubject.OnNext(RefreshToken);
            ReportState(EOAuthTokenState.NoToken);
            return Task.FromResult(true);
        }
        
        private void UpdateTokenState()
        {
            if (String.IsNullOrEmpty(RefreshToken))
            {
                ReportState(EOAuthTokenState.NoToken);
            }

            if (TokenExpired)
            {
                // Will immediately report "in progress"
                DoRefreshToken();
            }
            else
            {
                ReportState(EOAuthTokenState.TokenPresent);
            }
        }

        /// <summary>
        /// The refresh token is replaced only when the server returns a different, non-empty one.
        /// For example, a refresh response with no refresh token keeps the old one, and no emit
        /// happens.
        /// </summary>
        private void UpdateTokenDetails(CyreTro.MediaEndpoint.Support.OAuthToken token, string username)
        {
            bool didTokenChange;

            lock (lockObject)
            {
                AccessToken = token.AccessToken;

                // #CDS-3613-13
                if (!String.IsNullOrEmpty(token.RefreshToken) && RefreshToken != token.RefreshToken)
                {
                    RefreshToken = token.RefreshToken;
                    didTokenChange = true;
                }
                else
                {
                    didTokenChange = false;
                }
                Username = username;
                TokenExpired = false;
                FetchInProgress = false;
                // Expiry is in seconds and the timer takes milliseconds, so an expiry of 3600 arms
                // the timer for 3,600,000.
                expiryTimer.FireIn(token.Expiry * 1000);
            }

            if (didTokenChange)
            {
                // Push this update AFTER releasing the lock
                this.refreshTokenSubject.OnNext(RefreshToken);
            }

            var tokenChanged = didTokenChange ? "Yes" : "No";

            log.With(nameof(OAuthToken), nameof(UpdateTokenDetails)).Write($"{ServiceId} => OAuth token updated. Expires in: {token.Expiry}s. Did refresh tokens change? {tokenChanged}");
            ReportState(EOAuthTokenState.TokenPresent);
        }

        /// <summary>
        /// Posting to the watchable thread lets timer callbacks and task continuations report
        /// state. Once disposeHandler is disposed, the update is skipped.
        /// </summary>
        private void ReportState(EOAuthTokenState state)
        {
            thread.ScheduleWhenNotDisposed(disposeHandler, () =>
            {
                watchableTokenState.Update(state);
            });
        }

        private Task DoRefreshToken()
        {
            lock (lockObject)
            {
                // The flag is checked and set under one lock, so only one fetch runs at a time.
                if (FetchInProgress)
                {
                    return currentFetchTask;
                }

                FetchInProgress = true;
            }

            return GetNewToken(loginHandler.FetchAccessToken(RefreshToken, cancellationTokenSource.Token));
        }

        /// <summary>
        /// The lambda is async, so ContinueWith yields a nested task. Unwrap makes the returned
        /// task complete only after the username fetch and UpdateTokenDetails have finished.
        /// </summary>
        private Task GetNewToken(Task<CyreTro.MediaEndpoint.Support.OAuthToken> fetchTask)
        {
            ReportState(EOAuthTokenState.TokenRefreshInProgress);

            currentFetchTask = fetchTask.ContinueWith(async (t) =>
            {
                // Ensure we can fetch another token if our newly acquired one expires.
                lock (lockObject)
                {
                    // The flag is cleared first, so a later expiry or request can start a new
                    // fetch even when this one failed.
                    FetchInProgress = false;
                }

                if (t.IsFaulted)
                {
                    log.With(nameof(OAuthToken), nameof(GetNewToken))
                       .Write($"{ServiceId} => Failed to fetch an access token.", t.Exception.GetBaseException());
                    lock (lockObject)
                    {
                        // Marking the token expired makes the next GetAccessToken try to refresh
                        // again.
                        TokenExpired = true;
                    }
                    ReportState(EOAuthTokenState.TokenExpired);
                    return;
                }

                var incomingToken = t.Result;
                try
                {
                    // The username is fetched again for each new access token.
                    var user = await loginHandler.GetUsernameForToken(incomingToken.AccessToken, cancellationTokenSource.Token);
                    UpdateTokenDetails(incomingToken, user);
                }
                catch (Exception ex)
                {
                    log.With(nameof(OAuthToken), nameof(GetNewToken))
                       .Write($"{ServiceId} => AccessToken correctly fetched, but unable to obtain username. Perhaps incorrect scopes have been requested?", ex);
                    // Here the token fields and TokenExpired are left as they were; only the
                    // reported state changes.
                    ReportState(EOAuthTokenState.TokenExpired);
                }
            }, cancellationTokenSource.Token).Unwrap();

            return currentFetchTask;
        }

        private void OnTimerExpired()
        {
            log.With(nameof(OAuthToken), nameof(OnTimerExpired)).Write($"{ServiceId} => Token has expired. Fetching a new one.");
            // TokenExpired is not set here, so callers keep getting the old cached token until the
            // refresh completes.
            DoRefreshToken();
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
                // The dispose handler is disposed first, so state reports still queued become
                // no-ops. Cancelling the source then stops any fetch or username request that is
                // running.
                this.disposeHandler.Dispose();
                this.cancellationTokenSource.Cancel();
                this.cancellationTokenSource.Dispose();
                this.expiryTimer.Cancel();
                this.expiryTimer.Dispose();
                this.watchableTokenState.Dispose();
            }
        }
    }
}
