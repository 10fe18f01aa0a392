/*
 * Keeps a user signed in from a bearer token and an optional refresh token, and publishes the
 * result as a watchable authentication status. Login checks the token's scopes, fetches user info,
 * stores the tokens and schedules a renewal shortly before the token expires. TryRenewToken
 * exchanges the refresh token for new tokens and logs in again with them. Failed renewals are
 * retried with a growing delay. All token fields and cancellation sources are shared under one
 * lock. Status changes are posted to the watchable thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using meldaTo;
using CyreTro.Os.App;

namespace CyreTro.Os.JalleNex.Authentication
{
    internal class AuthenticationWorker : IAuthenticationWorker, IDisposable
    {
        /// <summary>
        /// Guards the stored tokens, both cancellation sources and tryRenewTask. Every access to
        /// them, including timer callbacks, takes this lock.
        /// </summary>
        private readonly object lockObj = new object();
        private readonly IWatchableThread thread;
        private readonly ITokenEndpoint tokenEndpoint;
        private readonly IUserInfoEndpoint userInfoEndpoint;
        private readonly Watchable<IAuthenticationStatus> watchableLoginStatus;
        private readonly ILog log;
        private readonly linnCrashReport.Interfaces.ICrashReport crashReport;
        private readonly int maxRetries;
        private readonly int initialRetryRenewDelayMs;
        private readonly IBearerTokenValidator bearerTokenValidator;
        /// <summary>
        /// Tokens of the current session, null after Logout. Timer callbacks compare against them
        /// to tell whether a scheduled renewal is stale.
        /// </summary>
        private string bearerToken;
        private string refreshToken;
        private bool disposed;
        /// <summary>
        /// The renewal in progress, or null when none is running. Callers of TryRenewToken share
        /// it.
        /// </summary>
        private Task<bool> tryRenewTask;
        private int retryRenewCount;
        /// <summary>
        /// A double because ScheduleRetryRenewToken multiplies it by 2.5 after each retry. It is
        /// reset to initialRetryRenewDelayMs after a successful re-login.
        /// </summary>
        private double retryRenewDelayMs;
        /// <summary>
        /// At most one of cancelTryRenew and cancelLogin is expected to be set at a time, as
        /// asserted in CancelOutstandingTasks.
        /// </summary>
        private CancellationTokenSource cancelTryRenew;
        private CancellationTokenSource cancelLogin;

        public AuthenticationWorker(
            IWatchableThread thread,
            ITokenEndpoint tokenEndpoint,
            IUserInfoEndpoint userInfoEndpoint,
            IBearerTokenValidator bearerTokenValidator,
            ILog log,
            linnCrashReport.Interfaces.ICrashReport crashReport,
            int initialRetryRenewDelayMs,
            int maxRetries
        )
        {
            this.thread = thread;
            this.tokenEndpoint = tokenEndpoint;
            this.userInfoEndpoint = userInfoEndpoint;
            this.log = log;
            this.crashReport = crashReport;
            this.retryRenewDelayMs = initialRetryRenewDelayMs;
            this.initialRetryRenewDelayMs = initialRetryRenewDelayMs;
            this.maxRetries = maxRetries;
            this.bearerTokenValidator = bearerTokenValidator;
            // Starts from an empty AuthenticationStatus, so observers see a logged-out state until
            // the first update.
            this.watchableLoginStatus = new Watchable<IAuthenticationStatus>(thread, "AuthenticationWorker.Status", new CyreTro.Os.JalleNex.Authentication.AuthenticationStatus());
        }

        public IWatchable<IAuthenticationStatus> Status => this.watchableLoginStatus;

        /// <summary>
        /// Returns true only when user info was obtained. Failures are reported and logged, not
        /// thrown.
        /// </summary>
        public async Task<bool> Login(string bearerToken, string refreshToken)
        {
            this.log.With("AuthenticationWorker", "Login").Write($"bearer: {!string.IsNullOrEmpty(bearerToken)} refresh: {!string.IsNullOrEmpty(refreshToken)}");
            Do.Assert(bearerToken != null);

            CancellationToken cancellationToken;
            lock (this.lockObj)
            {
                // Stops any pending login, renewal or scheduled timer before starting this
                // attempt, so only the newest attempt can publish a status.
                this.CancelOutstandingTasks();
                this.cancelLogin = new CancellationTokenSource();
                cancellationToken = this.cancelLogin.Token;
            }

            UserInfoResponse userInfo = null;
            RefreshTokenResponse refreshResponse = null;
            try
            {
                // A token with the wrong scopes throws InvalidTokenScopesException. The outer
                // catch handles it, so Login returns false without calling the endpoint.
                this.VerifyScopes(bearerToken);

                try
                {
                    // Try to fetch user info
                    userInfo = await this.userInfoEndpoint.GetUserInfo(bearerToken, cancellationToken);
                }
                catch (InvalidTokenException e)
                {
                    this.crashReport.ReportException(e);
                    // Sometimes we get a valid bearerToken but can't use it - we can renew it with refreshToken if available
                    if (!string.IsNullOrEmpty(refreshToken))
                    {
                        this.log.With("AuthenticationWorker", "Login").Write("attempting renew");
                        // A rejected bearer token is recovered only when a refresh token was
                        // supplied. Otherwise userInfo stays null and the else branch logs out.
                        refreshResponse = await this.tokenEndpoint.RenewRefreshToken(refreshToken, cancellationToken);
                        if (refreshResponse != null)
                        {
                            this.VerifyScopes(refreshResponse.AccessToken);
                            // Re-fetch user info using renewed token
                            userInfo = await this.userInfoEndpoint.GetUserInfo(refreshResponse.AccessToken, cancellationToken);
                        }
                    }
                }

                if (userInfo != null)
                {
                    this.log.With("AuthenticationWorker", "Login").Write("success");
                    // When a renewal happened, the renewed tokens replace the arguments. A renewal
                    // response without a refresh token keeps the old one.
                    bearerToken = refreshResponse?.AccessToken ?? bearerToken;
                    refreshToken = refreshResponse?.RefreshToken ?? refreshToken;

                    lock (this.lockObj)
                    {
                        this.bearerToken = bearerToken;
                        this.refreshToken = refreshToken;
                    }

                    this.UpdateStatus(new CyreTro.Os.JalleNex.Authentication.AuthenticationStatus
                    {
                        IsLoggedIn = true,
                        BearerToken = bearerToken,
                        RefreshToken = refreshToken,
                        Email = userInfo.Email,
                        UserId = userInfo.Sub,
                        IsStaffAccount = !string.IsNullOrEmpty(userInfo.EmployeeDetails)
                    });
                    // The same cancellation token as this login is passed, so a later Login or
                    // Logout cancels the expiry timer.
                    this.ScheduleRefreshOnExpiry(bearerToken, refreshToken, cancellationToken);
                }
                else
                {
                    this.log.With("AuthenticationWorker", "Login").Write("no user details: logging out");
                    this.Logout();
                    this.crashReport.ReportException(new Exception("Failed to login - stale token but no refresh token found"));
                }
            }
            catch (System.Exception e)
            {
                e.Data.Add("AdditionalMessage", "AuthenticationWorker failed to login to Peldevio Account with provided bearer/refresh token - logging user out");

                this.crashReport.ReportException(e);
                this.log.With("AuthenticationWorker", "Login").Write("failed: " + e.Message + ", logging out");
            }

            return userInfo != null;
        }

        public void Logout()
        {
            this.log.With("AuthenticationWorker", "Logout").Write("logging out");
            // Resetting the retry count lets a later session start with the full number of renewal
            // attempts.
            this.CancelOutstandingTasks();
            this.retryRenewCount = 0;
            lock (this.lockObj)
            {
                this.bearerToken = null;
                this.refreshToken = null;
            }

            // The update is forced, so observers are notified even if the status is already the
            // empty one.
            this.UpdateStatus(new CyreTro.Os.JalleNex.Authentication.AuthenticationStatus(), true);
        }

        public Task<bool> TryRenewToken()
        {
            // Ensure single threaded access to shared data
            lock (this.lockObj)
            {
                // Ensure only one task to renew active
                if (this.tryRenewTask == null)
                {
                    // A new renewal cancels the current login source and its expiry timer. Its own
                    // token source then becomes the one that Login or Logout will cancel.
                    this.CancelOutstandingTasks();
                    this.cancelTryRenew = new CancellationTokenSource();
                    this.tryRenewTask = this.TryRenewTokenTask(this.bearerToken, this.refreshToken, this.cancelTryRenew.Token);

                    // Reset renew task when complete
                    this.tryRenewTask.ContinueWith(_ =>
                    {
                        // Ensure single threaded access to shared data
                        lock (this.lockObj)
                        {
                            this.tryRenewTask = null;
                        }
                    });
                }

                return this.tryRenewTask;
            }
        }

        /// <summary>
        /// The tokens are captured when the task starts. A missing refresh token logs out and
        /// faults the task with InvalidTokenException rather than returning false.
        /// </summary>
        private async Task<bool> TryRenewTokenTask(string bearerToken, string refreshToken, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(refreshToken))
            {
                this.log.With("AuthenticationWorker", "TryRenewTokenTask").Write("No refresh token: logout");
                this.Logout();
                throw new InvalidTokenException();
            }

            try
            {
                // Once retryRenewCount reaches maxRetries, no request is made and false is
                // returned.
                if (this.retryRenewCount < this.maxRetries)
                {
                    // Try to renew token
                    var renewResult = await this.tokenEndpoint.RenewRefreshToken(refreshToken, cancellationToken);
                    this.VerifyScopes(renewResult.AccessToken);

                    this.log.With("AuthenticationWorker", "TryRenewTokenTask").Write("renew succeeded: re-login");
                    lock (this.lockObj)
                    {
                        // Keep the renewed tokens so a later attempt uses them.
                        this.bearerToken = renewResult.AccessToken;
                        this.refreshToken = renewResult.RefreshToken ?? refreshToken;
                    }

                    // Login runs synchronously up to its first await, so the cancelLogin source it
                    // creates already exists when its token is read below.
                    var loginTask = this.Login(renewResult.AccessToken, renewResult.RefreshToken);
                    CancellationToken loginCancellationToken;
                    lock (this.lockObj)
                    {
                        loginCancellationToken = this.cancelLogin?.Token ?? new CancellationToken(true);
                    }

                    if (await loginTask)
                    {
                        this.retryRenewCount = 0;
                        this.retryRenewDelayMs = this.initialRetryRenewDelayMs;
                        return true;
                    }

                    // If a newer Login or Logout cancelled that source, the failure belongs to a
                    // superseded attempt and no retry is scheduled.
                    if (!loginCancellationToken.IsCancellationRequested)
                    {
                        this.retryRenewCount++;
                        this.log.With("AuthenticationWorker", "TryRenewTokenTask").Write($"re-login failed. Retry attempt {this.retryRenewCount}");
                        this.ScheduleRetryRenewToken(loginCancellationToken);
                    }

                    return false;
                }

                this.log.With("AuthenticationWorker", "TryRenewTokenTask").Write("refresh retry count exceeded: logout");
                return false;
            }
            catch (InvalidTokenException)
            {
                this.log.With("AuthenticationWorker", "TryRenewTokenTask").Write("renew rejected: logout");
                this.Logout();
                return false;
            }
            catch (InvalidTokenScopesException)
            {
                this.log.With("AuthenticationWorker", "TryRenewTokenTask").Write("renew rejected (invalid scopes): logout");
                this.Logout();
                return false;
            }
            catch (System.Exception e)
            {
                this.retryRenewCount++;
                this.log.With("AuthenticationWorker", "TryRenewTokenTask").Write($"renew error: {e.Message}. Retry attempt {this.retryRenewCount}");
                this.UpdateStatus(new CyreTro.Os.JalleNex.Authentication.AuthenticationStatus
                {
                    IsLoggedIn = false,
                    BearerToken = bearerToken,
                    RefreshToken = refreshToken,
                    Email = null,
                    UserId = null,
                    IsStaffAccount = false
                });
                this.ScheduleRetryRenewToken(cancellationToken);
                return false;
            }
        }

        private void VerifyScopes(string bearerToken)
        {
            if (!this.bearerTokenValidator.ValidateScopes(bearerToken))
            {
                throw new InvalidTokenScopesException();
            }
        }

        /// <summary>
        /// Nothing is scheduled without a refresh token, for a token that JWT.Decode cannot read,
        /// or when expiry is less than 5 seconds away. For example, a token expiring 60 seconds
        /// from now triggers a renewal after 55 seconds.
        /// </summary>
        private void ScheduleRefreshOnExpiry(string bearerToken, string refreshToken, CancellationToken cancellationToken)
        {
            if (!string.IsNullOrEmpty(refreshToken))
            {
                var jwt = JWT.Decode(bearerToken);
                if (jwt != null)
                {
                    var expiry = jwt.Expiry();
                    var now = DateTime.Now;

                    // Try to refresh token 5 secs before expiry
                    expiry = expiry.Subtract(TimeSpan.FromSeconds(5.0));
                    if (expiry > now)
                    {
                        Task.Delay(expiry.Subtract(now), cancellationToken).ContinueWith(
                            t =>
                            {
                                if (!cancellationToken.IsCancellationRequested)
                                {
                                    // Ensure renew works with current token
                                    lock (this.lockObj)
                                    {
                                        // A renewal only starts if the tokens have not changed
                                        // since scheduling. TryRenewToken takes the same lock
                                        // again, which is allowed because C# locks are re-entrant.
                                        if (string.Equals(this.bearerToken, bearerToken) && string.Equals(this.refreshToken, refreshToken))
                                        {
                                            this.TryRenewToken();
                                        }
                                    }
                                }
                            },
                            cancellationToken,
                            TaskContinuationOptions.NotOnCanceled,
                            TaskScheduler.Default);
                    }
                }
            }
        }

        /// <summary>
        /// The delay is taken before it is multiplied. With an initial 1000 ms the waits are 1000,
        /// 2500 and 6250 ms.
        /// </summary>
        private void ScheduleRetryRenewToken(CancellationToken cancellationToken)
        {
            Task.Delay((int)this.retryRenewDelayMs, cancellationToken).ContinueWith(
                t =>
                {
                    this.retryRenewDelayMs *= 2.5;
                    this.TryRenewToken();
                },
                cancellationToken,
                TaskContinuationOptions.NotOnCanceled,
                TaskScheduler.Default);
        }

        /// <summary>
        /// Runs on the watchable thread. An equal status is skipped unless force is set, and
        /// nothing is published after disposal.
        /// </summary>
        private void UpdateStatus(IAuthenticationStatus status, bool force = false)
        {
            this.thread.Schedule(() =>
            {
                // The non-short-circuit | evaluates Equals even when force is true. The result is
                // the same as with ||.
                if (!this.disposed && (!this.watchableLoginStatus.Value.Equals(status) | force))
                { 
                    this.watchableLoginStatus.Update(status);
                }
            });
        }

        private void CancelOutstandingTasks()
        {
            lock (this.lockObj)
            {
                Do.Assert(this.cancelLogin == null || this.cancelTryRenew == null); // if both tasks are cancelling then something's wrong

                if (this.cancelTryRenew != null)
                {
                    this.cancelTryRenew.Cancel();
                    this.cancelTryRenew.Dispose();
                    this.cancelTryRenew = null;
                }

                if (this.cancelLogin != null)
                {
                    this.cancelLogin.Cancel();
                    this.cancelLogin.Dispose();
                    this.cancelLogin = null;
                }
            }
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
                // Asserts that Dispose runs only once. Setting disposed makes any UpdateStatus
                // calls already queued do nothing.
                Do.Assert(!this.disposed);
                this.disposed = true;

                this.CancelOutstandingTasks();
                this.watchableLoginStatus.Dispose();
            }
        }
    }
}
