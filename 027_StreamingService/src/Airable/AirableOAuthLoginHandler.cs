/*
 * Adapts an Airable client to the OAuth streaming-service handler and endpoint-factory interfaces.
 * Getting the login URL, parsing redirects, logout and token refresh are passed straight to the
 * client. The client's service-state stream is translated into OAuth login states and republished
 * through a subject that starts at Waiting. Endpoint creation turns a callback-style factory
 * delegate into a task that also ends as cancelled when the token fires. Limited-input,
 * long-lived-token and enable operations throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Airable;
using CyreTro.Os.App;
using StreamingService.OAuth;

namespace StreamingService.Airable
{


    internal class AirableOAuthLoginHandler : IOAuthStreamingServiceHandler, IStreamingServiceEndpointFactory
    {
        private readonly IAirableClient airableClient;
        private readonly IDisposable stateSubscription;
        private readonly OAuthBackedEndpointFactory endpointFactory;

        /// <summary>
        /// A BehaviorSubject replays the latest value to each new subscriber, so late observers see
        /// the current login state at once rather than waiting for the next change.
        /// </summary>
        private readonly BehaviorSubject<EOAuthLoginState> observableState;

        public AirableOAuthLoginHandler(IAirableClient airableClient, OAuthBackedEndpointFactory endpointFactory)
        {
            this.airableClient = airableClient;
            this.endpointFactory = endpointFactory;
            observableState = new BehaviorSubject<EOAuthLoginState>(EOAuthLoginState.Waiting);
            // The subject must be created before this subscription, because if the client's State
            // stream pushes a value on subscribe, the handler calls OnNext on it immediately.
            stateSubscription = airableClient.State.Subscribe(OnAirableClientStateChanged);
        }

        public IObservable<EOAuthLoginState> State => observableState;
        public virtual IObservable<string> CurrentUsername => airableClient.CurrentUsername;
        public IEnumerable<string> CookieDomains => Array.Empty<string>();

        public Task<string> GetLoginUrl()
        {
            return airableClient.GetOAuthLoginUrl();
        }

        public RedirectUrlDetails TryParseRedirectUrl(Uri uri)
        {
            bool success = airableClient.TryParseRedirectUrl(uri);

            // No token details are returned; anyone awaiting CompletionCallback gets null from an
            // already-completed task.
            return new RedirectUrlDetails
            {
                Success = success,
                CompletionCallback = Task.FromResult<OAuthTokenDetails>(null),
            };
        }

        public Task Logout()
        {
            return airableClient.Logout();
        }

        public Task ForceRefreshToken()
        {
            return airableClient.Refresh();
        }

        public Task<LimitedInputFlowDetails> BeginLimitedInputFlow()
        {
            throw new NotSupportedException($"LIF flow is not supported by Airable services - yet.");
        }

        public Task SetLongLivedToken(string tokenId, string refreshToken)
        {
            throw new NotSupportedException($"Long-Lived tokens are not supported by Airable services - yet.");
        }

        public IObservable<bool> EnabledState => Observable.Return(true);

        public Task Enable()
        {
            throw new NotSupportedException("Action is not supported by Airable.");
        }

        public Task<IProxyMediaEndpoint> CreateEndpoint(CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<IProxyMediaEndpoint>();
            // This lets cancellation end the task even if the factory never calls back; because
            // every completion uses TrySet*, whichever of cancel, result or error comes first wins
            // and the rest are ignored.
            var cancellationWatcher = cancellationToken.Register(() => tcs.TrySetCanceled());

            // The factory reports its outcome through the success and failure callbacks rather
            // than a return value.
            endpointFactory(null, null, cancellationToken,
                ep => tcs.TrySetResult(ep),
                ex => tcs.TrySetException(ex));

            // The registration is released once the task finishes in any way, so the token stops
            // referencing the completion source.
            tcs.Task.ContinueWith(_ => cancellationWatcher.Dispose());

            return tcs.Task;
        }

        private void OnAirableClientStateChanged(EAirableServiceState clientState)
        {
            switch (clientState)
            {
                // Uninitialised leaves the last published state unchanged.
                case EAirableServiceState.Uninitialised:
                    // ignore.
                    break;
                case EAirableServiceState.Browsing:
                    observableState.OnNext(EOAuthLoginState.Waiting);
                    break;
                case EAirableServiceState.TokenExpired:
                    observableState.OnNext(EOAuthLoginState.TokenExpired);
                    break;
                // ServiceOffline reaches the assertion call and publishes no new state.
                case EAirableServiceState.ServiceOffline:
                    {
                        Do.Assert(false);
                        break;
                    }
                case EAirableServiceState.NoToken:
                    observableState.OnNext(EOAuthLoginState.NoToken);
                    break;
                case EAirableServiceState.LoggedIn:
                    observableState.OnNext(EOAuthLoginState.LoggedIn);
                    break;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only managed resources are held, so nothing is released when disposing is false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                stateSubscription.Dispose();
                observableState.Dispose();
            }
        }
    }
}
