/*
 * Every trigger goes through Restart: a login status change, SetSuspended and a reported failure
 * each cancel the running session, publish null and, when there is a token and no suspension,
 * start RunSession after a delay. RunSession opens a session at the sessions path and publishes
 * its socket address. While the session gave a renew link, it renews every ten minutes and
 * publishes the address again after each renewal. A refused token asks authentication to renew the
 * token, and other errors restart after five seconds.
 */
using System;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using meldaTo;
using CyreTro.Os.App;
using CyreTro.Os.JalleNex.Authentication;

namespace CyreTro.Os.JalleNex.Socket
{
    // Keeps one socket session open while the user is logged in and not suspended: opens it with the
    // bearer token, renews it before it lapses, opens a new one after a failure, and publishes the
    // session's socket address (null while there is none).
    internal class SocketSessionManager : ISocketSessionManager, IDisposable
    {
        private const string kSessionsPath = "/sockets/sessions";
        private static readonly TimeSpan kRenewInterval = TimeSpan.FromMinutes(10);
        private static readonly TimeSpan kRetryDelay = TimeSpan.FromSeconds(5);
        private readonly object lockObj = new object();
        private readonly IJalleNexAuthentication authentication;
        private readonly ISocketSessionsEndpoint endpoint;
        private readonly Uri authenticationBaseAddress;
        private readonly ILog log;
        /// <summary>
        /// A BehaviorSubject, so a subscriber that joins late, such as SocketManager.Start,
        /// receives the latest address, or null, at once.
        /// </summary>
        private readonly BehaviorSubject<string> sessionEndpoint = new BehaviorSubject<string>(null);
        private readonly IDisposable statusWatcher;
        private string bearerToken;
        private bool suspended;
        private CancellationTokenSource cancelSession;

        public SocketSessionManager(IJalleNexAuthentication authentication, ISocketSessionsEndpoint endpoint, string authenticationBaseAddress, ILog log)
        {
            this.authentication = authentication;
            this.endpoint = endpoint;
            this.authenticationBaseAddress = new Uri(authenticationBaseAddress);
            this.log = log;
            this.statusWatcher = authentication.Status.CreateWatcher(status =>
            {
                lock (this.lockObj)
                {
                    this.bearerToken = status.IsLoggedIn ? status.BearerToken : null;
                }
                // Restarts without delay, so a new token replaces the running session and a logout
                // leaves only the null address.
                this.Restart(TimeSpan.Zero);
            });
        }

        public IObservable<string> SessionEndpoint => this.sessionEndpoint;

        public void NotifyFailed()
        {
            this.log.With("SocketSessionManager", "NotifyFailed").Write("socket failed: new session");
            // A socket failure waits kRetryDelay, five seconds, before the new session is opened.
            this.Restart(kRetryDelay);
        }

        public void SetSuspended(bool suspended)
        {
            lock (this.lockObj)
            {
                this.suspended = suspended;
            }
            this.Restart(TimeSpan.Zero);
        }

        /// <summary>
        /// Cancels the previous run before starting another. The token is null when suspended or
        /// logged out, in which case null is published and no session starts.
        /// </summary>
        private void Restart(TimeSpan delay)
        {
            string token;
            CancellationToken cancellationToken;
            lock (this.lockObj)
            {
                this.cancelSession?.Cancel();
                this.cancelSession = new CancellationTokenSource();
                cancellationToken = this.cancelSession.Token;
                token = this.suspended ? null : this.bearerToken;
            }
            // Null goes out before the new session's address, so SocketManager closes the old
            // socket first.
            this.sessionEndpoint.OnNext(null);
            if (token != null)
            {
                _ = this.RunSession(token, delay, cancellationToken);
            }
        }

        private async Task RunSession(string token, TimeSpan delay, CancellationToken cancellationToken)
        {
            try
            {
                await Task.Delay(delay, cancellationToken);
                var session = await this.endpoint.Connect(new Uri(this.authenticationBaseAddress, kSessionsPath), token, cancellationToken);
                // The session's endpoints are looked up by relation; a session without a socket
                // link counts as failed and is retried after kRetryDelay.
                var socket = session?.Endpoints?.FirstOrDefault(l => l.Relation == "socket")?.Endpoint;
                var renew = session?.Endpoints?.FirstOrDefault(l => l.Relation == "renew")?.Endpoint;
                if (socket == null)
                {
                    throw new InvalidOperationException("session has no socket link");
                }
                this.sessionEndpoint.OnNext(socket);
                // With no renew link, the task ends after publishing and the address stands until
                // the next Restart.
                while (renew != null)
                {
                    await Task.Delay(kRenewInterval, cancellationToken);
                    await this.endpoint.Renew(new Uri(this.authenticationBaseAddress, renew), token, cancellationToken);
                    // Publishing the same address again makes SocketManager replace its socket
                    // after each renewal, since Connect reconnects on every address.
                    this.sessionEndpoint.OnNext(socket);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (InvalidTokenException)
            {
                // A renewed token comes back through Status and starts a new session.
                this.log.With("SocketSessionManager", "RunSession").Write("token refused: renewing token");
                this.authentication.TryRenewToken();
            }
            catch (Exception e)
            {
                this.log.With("SocketSessionManager", "RunSession").Write("session failed: " + e.Message);
                // A run that was cancelled while failing is not retried, because its Restart
                // already started the next run.
                if (!cancellationToken.IsCancellationRequested)
                {
                    this.Restart(kRetryDelay);
                }
            }
        }

        /// <summary>
        /// Clearing the token under the lock means any later Restart publishes null and starts no
        /// session.
        /// </summary>
        public void Dispose()
        {
            this.statusWatcher.Dispose();
            lock (this.lockObj)
            {
                this.cancelSession?.Cancel();
                this.bearerToken = null;
            }
            this.sessionEndpoint.OnCompleted();
        }
    }
}
