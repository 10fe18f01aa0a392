/*
 * Adapts an Airable client to the username/password login handler and endpoint factory interfaces.
 * The client's state stream is translated into login states held in a BehaviorSubject. That
 * subject starts at Waiting, and callers observe it through State. Logout, refresh and login calls
 * pass straight to the client. Endpoint creation wraps the callback-style factory in a Task that
 * can be cancelled. Dispose detaches from the client before disposing the subject.
 */
using System;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Airable;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using Observable = System.Reactive.Linq.Observable;

namespace StreamingService.Airable
{
    internal class AirableLoginHandler : IUsernamePasswordStreamingServiceHandler, IStreamingServiceEndpointFactory
    {
        private const string kNotSupported = "Action is not supported by Airable.";

        private readonly global::Airable.IAirableClient airableClient;
        private readonly UsernamePasswordBackedEndpointFactory endpointFactory;
        /// <summary>
        /// Holds the latest translated login state, so each new subscriber to State immediately
        /// receives the current value, starting with Waiting before the client reports anything.
        /// </summary>
        private readonly BehaviorSubject<EUsernamePasswordLoginState> observableState;
        private readonly IDisposable stateSubscription;

        public AirableLoginHandler(global::Airable.IAirableClient airableClient, UsernamePasswordBackedEndpointFactory endpointFactory)
        {
            this.airableClient = airableClient;
            this.endpointFactory = endpointFactory;

            observableState = new BehaviorSubject<EUsernamePasswordLoginState>(EUsernamePasswordLoginState.Waiting);
            // The subscription is kept so Dispose can detach from the client; from here on every
            // client state change updates observableState.
            stateSubscription = this.airableClient.State.Subscribe(OnAirableClientStateChanged);
        }

        public virtual IObservable<string> CurrentUsername { get { return airableClient.CurrentUsername; } }

        public IObservable<EUsernamePasswordLoginState> State { get { return observableState; } }

        public Task Logout()
        {
            return airableClient.Logout();
        }

        public Task Relogin()
        {
            return airableClient.Refresh();
        }

        public Task<bool> Login(string username, string password, bool verifyFirst = true)
        {
            return airableClient.Login(username, password);
        }

        public Task<bool> Verify(string username, string password)
        {
            return airableClient.Login(username, password);
        }

        public IObservable<bool> EnabledState
        {
            // Reports enabled on every subscription, so callers have no reason to call Enable,
            // which throws.
            get { return Observable.Return(true); }
        }

        public Task Enable()
        {
            throw new NotSupportedException(kNotSupported);
        }

        public Task<IProxyMediaEndpoint> CreateEndpoint(CancellationToken cancellationToken)
        {
            // The success callback, the error callback and the cancellation token all use TrySet
            // calls, so whichever happens first decides the task's outcome and the later ones are
            // ignored.
            var tcs = new TaskCompletionSource<IProxyMediaEndpoint>();
            var cancellationWatcher = cancellationToken.Register(() => { tcs.TrySetCanceled(); });
            endpointFactory.Invoke(null, null, cancellationToken, ep => { tcs.TrySetResult(ep); }, ex => { tcs.TrySetException(ex); });
            // Runs however the task ends (success, fault or cancel), so the cancellation
            // registration is released and does not outlive the request.
            tcs.Task.ContinueWith(_ => { cancellationWatcher.Dispose(); });
            return tcs.Task;
        }

        /// <summary>
        /// Maps each client state to one login state; a value not listed here leaves the current
        /// login state unchanged because the switch has no default.
        /// </summary>
        private void OnAirableClientStateChanged(EAirableServiceState clientState)
        {
            switch (clientState)
            {
                case EAirableServiceState.Inactive:
                    observableState.OnNext(EUsernamePasswordLoginState.Waiting);
                    break;

                case EAirableServiceState.ConnectionError:
                    observableState.OnNext(EUsernamePasswordLoginState.LoginError);
                    break;

                case EAirableServiceState.Unauthorized:
                    observableState.OnNext(EUsernamePasswordLoginState.InvalidDetails);
                    break;

                case EAirableServiceState.SignedOut:
                    observableState.OnNext(EUsernamePasswordLoginState.NoDetails);
                    break;

                case EAirableServiceState.Active:
                    observableState.OnNext(EUsernamePasswordLoginState.LoggedIn);
                    break;
                    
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
                // The subscription is disposed first so that no further client state is pushed
                // into the subject after it has been disposed.
                stateSubscription.Dispose();
                observableState.Dispose();
            }
        }
    }
}
