/*
 * Holds the state every streaming service shares: a combined status stream that starts Busy and
 * that subclasses move through MoveToState, and an endpoint stream that stays null until an
 * endpoint is created. A subclass checks device support with CheckDeviceSupportsService and starts
 * StartWatchingForUsernameChanges so the Available message carries the username. It then calls
 * CreateEndpoint, and undoes it with CancelEndpointCreation and TearDownCurrentEndpoint.
 * endpointLock ties together the creation in flight, its result and the current endpoint, so a
 * cancelled creation never publishes.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;
using meldaTo;

namespace StreamingService
{
    /// <summary>
    /// What every streaming service shares: its id, the combined status its subclass moves it through, and the one
    /// endpoint it creates while logged in. A service without a login mode reports that mode as not supported.
    /// </summary>
    internal abstract class StreamingServiceBase : IOwnedStreamingService
    {
        private readonly object endpointLock = new object();
        /// <summary>
        /// Both subjects replay their latest value, so a new observer of CombinedState or Endpoint
        /// receives the current status or endpoint at once.
        /// </summary>
        private readonly BehaviorSubject<StreamingServiceStateCollection> combinedState;
        private readonly BehaviorSubject<IProxyMediaEndpoint> endpoint = new BehaviorSubject<IProxyMediaEndpoint>(null);
        /// <summary>
        /// The creation in flight; it is cleared when that creation finishes or is cancelled, and
        /// it is touched only under endpointLock.
        /// </summary>
        private CancellationTokenSource endpointCreation;
        private IProxyMediaEndpoint currentEndpoint;
        private IDisposable usernameWatcher;
        private string currentUsername = string.Empty;

        protected StreamingServiceBase(ILog log, StreamingServiceConstructionParams2 constructionParams)
        {
            Log = log;
            ServiceId = constructionParams.ServiceId;
            StatusLocalisation = constructionParams.StatusLocalisation;
            // The first status is Busy with the finding-service message, so observers always
            // receive a status on subscribing.
            combinedState = new BehaviorSubject<StreamingServiceStateCollection>(new StreamingServiceStateCollection(EStreamingServiceState.Busy, StatusLocalisation.FindingService()));
        }

        public string ServiceId { get; }
        protected ILog Log { get; }
        protected IStreamingServiceStatusLocalisation StatusLocalisation { get; }

        public abstract IObservable<EDeviceSupportState> DeviceSupportState { get; }
        public abstract IObservable<EPreferredLoginMethod> PreferredLoginMethod { get; }
        public abstract IObservable<string> CurrentUsername { get; }
        public virtual IObservable<bool> SupportsOAuthLogin => Observable.Return(false);
        public virtual IObservable<bool> SupportsUsernamePasswordLogin => Observable.Return(false);
        public virtual IObservable<EOAuthLoginState> OAuthLoginState => Observable.Return(EOAuthLoginState.NotSupported);
        public virtual IObservable<EUsernamePasswordLoginState> UsernamePasswordLoginState => Observable.Return(EUsernamePasswordLoginState.NotSupported);
        public virtual IOAuthStreamingServiceHandler OAuthHandler => null;
        public virtual IUsernamePasswordStreamingServiceHandler UsernamePasswordHandler => null;

        public IObservable<IProxyMediaEndpoint> Endpoint => endpoint;
        public IObservable<StreamingServiceStateCollection> CombinedState => combinedState;

        public abstract Task Logout();

        protected void MoveToState(EStreamingServiceState state, string statusMessage)
        {
            combinedState.OnNext(new StreamingServiceStateCollection(state, statusMessage));
        }

        /// <summary>
        /// Moves to the state that a device without support calls for and returns false; true when available.
        /// </summary>
        protected bool CheckDeviceSupportsService(EDeviceSupportState state)
        {
            // Any value not listed here falls through to true and leaves the status as it was.
            switch (state)
            {
                case EDeviceSupportState.NoRoom:
                    MoveToState(EStreamingServiceState.Busy, StatusLocalisation.WaitingForRoom());
                    return false;
                case EDeviceSupportState.NoSource:
                    MoveToState(EStreamingServiceState.Unsupported, StatusLocalisation.PlaylistSourceUnavailable());
                    return false;
                case EDeviceSupportState.NoFirmwareSupport:
                    MoveToState(EStreamingServiceState.Unsupported, StatusLocalisation.Unsupported());
                    return false;
                case EDeviceSupportState.NotAssociated:
                    MoveToState(EStreamingServiceState.NotAssociated, StatusLocalisation.NotAssociated());
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Keeps the username for the Available status, and refreshes that status when the username changes.
        /// </summary>
        protected void StartWatchingForUsernameChanges()
        {
            usernameWatcher = CurrentUsername.Subscribe(username =>
            {
                currentUsername = username ?? string.Empty;
                // The status is rewritten only while it is Available, so a username change never
                // lifts a Busy or error status.
                if (combinedState.Value.State == EStreamingServiceState.Available)
                {
                    MoveToState(EStreamingServiceState.Available, StatusLocalisation.Authenticated(currentUsername));
                }
            });
        }

        /// <summary>
        /// Busy until the factory gives the endpoint, then Available with it. A result that comes after
        /// CancelEndpointCreation is disposed unseen.
        /// </summary>
        protected void CreateEndpoint(IStreamingServiceEndpointFactory factory)
        {
            // The continuation captures this source rather than reading the field, so it tests
            // whether this particular creation was cancelled.
            var creation = new CancellationTokenSource();
            lock (endpointLock)
            {
                endpointCreation = creation;
            }
            MoveToState(EStreamingServiceState.Busy, StatusLocalisation.Subscribing());

            // ExecuteSynchronously runs the continuation on the thread that completes the
            // factory's task.
            factory.CreateEndpoint(creation.Token).ContinueWith(t =>
            {
                lock (endpointLock)
                {
                    // Cancellation is tested under the same lock that CancelEndpointCreation
                    // takes, so a result either lands before the cancel or is disposed after it,
                    // and is never published once cancelled.
                    if (creation.IsCancellationRequested)
                    {
                        // Only a completed task has a Result to dispose; reading Result on a
                        // faulted or cancelled task would throw.
                        if (t.Status == TaskStatus.RanToCompletion)
                        {
                            t.Result?.Dispose();
                        }
                        return;
                    }
                    endpointCreation = null;
                    if (t.Status != TaskStatus.RanToCompletion)
                    {
                        var error = t.Exception?.GetBaseException();
                        Log.With(ServiceId, nameof(CreateEndpoint)).Write("Failed to create the endpoint.", error);
                        // The error state follows the login mode: a service with a password
                        // handler reports UPLoginError, and any other service reports
                        // OAuthLoginError.
                        MoveToState(UsernamePasswordHandler != null ? EStreamingServiceState.UPLoginError : EStreamingServiceState.OAuthLoginError,
                                    StatusLocalisation.LoginError(error?.Message));
                        return;
                    }
                    // The endpoint is published before the status turns Available, so an observer
                    // reacting to Available already finds the endpoint set.
                    currentEndpoint = t.Result;
                    endpoint.OnNext(currentEndpoint);
                    MoveToState(EStreamingServiceState.Available, StatusLocalisation.Authenticated(currentUsername));
                }
            }, TaskContinuationOptions.ExecuteSynchronously);
        }

        protected void CancelEndpointCreation()
        {
            lock (endpointLock)
            {
                endpointCreation?.Cancel();
                endpointCreation = null;
            }
        }

        /// <summary>
        /// Null is published before the endpoint is disposed, so no one is handed a disposed endpoint.
        /// </summary>
        protected void TearDownCurrentEndpoint()
        {
            lock (endpointLock)
            {
                // Nothing to do when no endpoint was created or it has already been torn down.
                if (currentEndpoint == null)
                {
                    return;
                }
                var old = currentEndpoint;
                currentEndpoint = null;
                endpoint.OnNext(null);
                old.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Completing both subjects ends every observer's stream; the current endpoint is not
        /// disposed here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                usernameWatcher?.Dispose();
                endpoint.OnCompleted();
                combinedState.OnCompleted();
            }
        }
    }
}
