/*
 * A public facade that builds an AuthenticationWorker with fixed retry settings and forwards every
 * call to it. The Login, Logout and TryRenewToken wrappers return void, so the worker's task
 * results are not passed back to callers.
 */
using System;
using meldaTo;
using CyreTro.Os.App;

namespace CyreTro.Os.JalleNex.Authentication
{
    public class JalleNexAuthentication : IJalleNexAuthentication, IDisposable
    {
        private readonly IAuthenticationWorker worker;
        /// <summary>
        /// With the worker's 2.5 growth factor, retry delays start at 1000 ms and grow to 2500 and
        /// 6250 ms. At most 5 failed attempts are counted before renewal stops.
        /// </summary>
        private const int kInitialRetryRenewDelayMs = 1000;
        private const int kMaxRetries = 5;

        public JalleNexAuthentication(
            IWatchableThread thread,
            ITokenEndpoint tokenEndpoint,
            IUserInfoEndpoint userInfoEndpoint,
            IBearerTokenValidator bearerTokenValidator,
            ILog log,
            linnCrashReport.Interfaces.ICrashReport crashReport
            )
            : this(tokenEndpoint, new AuthenticationWorker(thread, tokenEndpoint, userInfoEndpoint, bearerTokenValidator, log, crashReport, kInitialRetryRenewDelayMs, kMaxRetries))
        {
        }

        /// <summary>
        /// Lets a different IAuthenticationWorker be supplied instead of the one built by the
        /// public constructor.
        /// </summary>
        internal JalleNexAuthentication(
            ITokenEndpoint tokenEndpoint,
            IAuthenticationWorker worker
            )
        {
            this.TokenEndpoint = tokenEndpoint;
            this.worker = worker;
        }

        public IWatchable<IAuthenticationStatus> Status => this.worker.Status;

        public ITokenEndpoint TokenEndpoint { get; private set; }

        /// <summary>
        /// With no refresh token, a rejected bearer token cannot be renewed, and the worker logs
        /// out.
        /// </summary>
        public void Login(string bearerToken) => this.worker.Login(bearerToken, null);

        public void Login(string bearerToken, string refreshToken) => this.worker.Login(bearerToken, refreshToken);

        public void Logout() => this.worker.Logout();

        public void TryRenewToken() => this.worker.TryRenewToken();

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.worker.Dispose();
            }
        }
    }
}
