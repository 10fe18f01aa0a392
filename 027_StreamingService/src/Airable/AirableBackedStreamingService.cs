/*
 * Runs a streaming service whose state follows two sources, a device capability watcher and an
 * Airable client, and whose login handler is exposed as the username/password handler. The
 * constructor merges both state streams with CombineLatest and hands each combined value to the
 * watchable thread. There OnStateChanged drops repeats, tears down any endpoint, then maps the
 * device state and client state to a service state, or builds an endpoint through the login
 * handler once signed in. The login handler also backs the username, login state and Logout.
 * Dispose stops endpoint work first, then releases the subscription, handler, client, watcher and
 * playlist checker.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using meldaTo;
using CyreTro.Os.App;
using CyreTro.MediaEndpoint.Support;
using Airable;
using Airable.MediaEndpoint;


namespace StreamingService.Airable
{
    internal class AirableBackedStreamingService : StreamingServiceBase
    {
        /// <summary>
        /// Lets the construction params supply a custom login handler from the client and endpoint
        /// factory; when none is given, the constructor builds a plain AirableLoginHandler from the
        /// same two values.
        /// </summary>
        public delegate AirableLoginHandler LoginHandlerFactory(IAirableClient client, UsernamePasswordBackedEndpointFactory endpointFactory);

        private readonly AirableLoginHandler handler = null;

        private readonly Func<string, Task> onSuccessfulLogout;
        private readonly IDeviceCapabilityWatcher deviceCapabilityWatcher;
        private readonly IWatchableThread thread;
        private readonly IAirableClient airableClient;
        private readonly IDisposable stateSubscription;
        private readonly DisposeHandler disposeHandler;
        private readonly IMediaEndpointPlaylistManager playlistManager;
        private readonly IMediaEndpointPlaylistsChecker playlistChecker;

        /// <summary>
        /// Last combined state acted on. It is null until the first value arrives, and because
        /// Equals returns false for null, the first value is always processed.
        /// </summary>
        private CombinedInternalState currentState;

        public AirableBackedStreamingService(string serviceId,
                                             string airableServiceId,
                                             ILog log,
                                             IWatchableThread thread,
                                             IAirableClient airableClient,
                                             IMediaEndpointPlaylistManager playlistManager,
                                             AirableBackedStreamingServiceConstructionParams constructionParams,
                                             IDeviceCapabilityWatcher deviceCapabilityWatcher)
            : base(log, constructionParams)
        {
            this.thread = thread;
            this.airableClient = airableClient;
            this.playlistManager = playlistManager;
            this.deviceCapabilityWatcher = deviceCapabilityWatcher;
            this.onSuccessfulLogout = constructionParams.OnSuccessfulLogout;
            AirableServiceId = airableServiceId;
            // Both flags compare against one login method value, so at most one of them is true;
            // with UsernamePassword, IsOAuthLogin is false and IsUsernamePasswordLogin is true.
            IsOAuthLogin = constructionParams.ServiceLoginMethod == EPreferredLoginMethod.OAuth;
            IsUsernamePasswordLogin = constructionParams.ServiceLoginMethod == EPreferredLoginMethod.UsernamePassword;

            PreferredLoginMethod = Observable.Return(constructionParams.ServiceLoginMethod);

            disposeHandler = new DisposeHandler();
            currentState = null;

            // The playlist checker exists only when a playlist manager is given; Dispose checks
            // both for null before unregistering it.
            if (playlistManager != null)
            {
                playlistChecker = new AirablePlaylistChecker(ServiceId, new TagManager());
                playlistManager.RegisterChecker(playlistChecker);
            }

            // The handler is assigned before the state subscription below, so a combined value
            // delivered at once still finds it set for CreateEndpoint.
            handler = constructionParams.LoginHandlerFactory?.Invoke(airableClient, constructionParams.UsernamePasswordBackedEndpointFactory) ?? new AirableLoginHandler(airableClient, constructionParams.UsernamePasswordBackedEndpointFactory);

            // CombineLatest emits only after both the watcher and the client have produced a
            // value, then again on every change of either, always pairing the latest of each. Each
            // pair is scheduled on the watchable thread together with disposeHandler rather than
            // handled on the emitting thread, so OnStateChanged runs there.
            stateSubscription = Observable.CombineLatest(
                                        this.deviceCapabilityWatcher.State,
                                        this.airableClient.State,
                                        (EDeviceSupportState deviceSupportState, EAirableServiceState airableClientState)
                                        =>
                                        {
                                            return new CombinedInternalState(deviceSupportState, airableClientState);
                                        })
            .Subscribe(
                x =>
                {
                    this.thread.ScheduleWhenNotDisposed(disposeHandler,
                                                        () =>
                                                        {
                                                            OnStateChanged(x);
                                                        });
                });
        }

        public override IObservable<EDeviceSupportState> DeviceSupportState
        {
            get
            {
                return deviceCapabilityWatcher.State;
            }
        }

        public override IObservable<bool> SupportsOAuthLogin
        {
            get
            {
                return Observable.Return(IsOAuthLogin);
            }
        }

        public override IObservable<bool> SupportsUsernamePasswordLogin
        {
            get
            {
                return Observable.Return(IsUsernamePasswordLogin);
            }
        }

        /// <summary>
        /// Set once in the constructor to a single-value stream of the configured method.
        /// </summary>
        public override IObservable<EPreferredLoginMethod> PreferredLoginMethod { get; }

        public override IObservable<string> CurrentUsername => handler.CurrentUsername;

        public override IUsernamePasswordStreamingServiceHandler UsernamePasswordHandler => handler;

        public override IObservable<EUsernamePasswordLoginState> UsernamePasswordLoginState =>
            handler.State;

        /// <summary>
        /// Returns the handler's logout task itself. The success callback is chained only for a
        /// task that ran to completion, so a faulted or cancelled logout skips it, and callers
        /// awaiting the result do not wait for the callback.
        /// </summary>
        public override Task Logout()
        {
            var task = handler.Logout();
            task.ContinueWith(
                async _ =>
                {
                    await onSuccessfulLogout?.Invoke(ServiceId);
                },
                TaskContinuationOptions.OnlyOnRanToCompletion);
            return task;
        }

        public string AirableServiceId { get; }
        public bool IsOAuthLogin { get; }
        public bool IsUsernamePasswordLogin { get; }

        /// <summary>
        /// Runs on the watchable thread for each combined value. currentState is updated before any
        /// work, so if a later step throws, the error is logged and the same combined value
        /// arriving again is ignored rather than retried.
        /// </summary>
        private void OnStateChanged(CombinedInternalState newState)
        {
            try
            {
                if (newState.Equals(currentState))
                {
                    return;
                }

                currentState = newState;

                // Any real change first drops a pending or live endpoint, even when moving between
                // two states that never had one; only the SignedIn branch builds a new one.
                CancelEndpointCreation();
                TearDownCurrentEndpoint();

                // These three device states win over the client state and return early; any other
                // device state falls through to the login check. For example, (NoRoom, SignedIn)
                // gives Busy with the waiting-for-room text and no endpoint.
                switch (newState.DeviceSupportState)
                {
                    case EDeviceSupportState.NoRoom:
                        MoveToState(EStreamingServiceState.Busy,
                            StatusLocalisation.WaitingForRoom());
                        return;
                    case EDeviceSupportState.NoFirmwareSupport:
                        MoveToState(EStreamingServiceState.Unsupported,
                            StatusLocalisation.Unsupported());
                        return;
                    case EDeviceSupportState.NotAssociated:
                        MoveToState(EStreamingServiceState.NotAssociated,
                            StatusLocalisation.NotAssociated());
                        return;
                }

                // An OAuth, username/password or no login method all go on to the client state
                // here; any other method makes the service unsupported.
                EPreferredLoginMethod activeLoginMethod = ChooseLoginMethod();

                switch (activeLoginMethod)
                {
                    case EPreferredLoginMethod.None:
                    case EPreferredLoginMethod.OAuth:
                    case EPreferredLoginMethod.UsernamePassword: OnInternalAirableStateChanged(newState.AirableClientState); break;
                    default:
                        MoveToState(EStreamingServiceState.Unsupported,
                            StatusLocalisation.Unsupported());
                        break;
                }
            }
            catch (Exception e)
            {
                Log.With("AirableBackedStreamingService-" + ServiceId, $@"{nameof(OnStateChanged)}")
                    .Write($@"Failed to update internal state for service.", e);
            }
        }

        /// <summary>
        /// Maps the client state to a service state. A value not listed here leaves the state as
        /// MoveToState last set it, with the endpoint already torn down by the caller. New counts
        /// as an internal login error, and UnauthenticatedFromRemote asks for login again with the
        /// invalid-login text.
        /// </summary>
        private void OnInternalAirableStateChanged(EAirableServiceState airableState)
        {
            switch (airableState)
            {
                case EAirableServiceState.Initialising:
                case EAirableServiceState.Subscribing:
                    MoveToState(EStreamingServiceState.Busy,
                        StatusLocalisation.Subscribing());
                    break;
                case EAirableServiceState.New:
                    MoveToState(EStreamingServiceState.UPLoginError,
                        StatusLocalisation.InternalError());
                    break;
                case EAirableServiceState.UsernamePasswordRequired:
                    MoveToState(EStreamingServiceState.UPLogin,
                        StatusLocalisation.NotLoggedIn());
                    break;
                case EAirableServiceState.UnauthenticatedFromRemote:
                    MoveToState(EStreamingServiceState.UPLogin,
                        StatusLocalisation.InvalidLogin());
                    break;
                // SignedIn is the only client state that builds an endpoint, passing the login
                // handler to CreateEndpoint.
                case EAirableServiceState.SignedIn:
                    CreateEndpoint(handler);
                    break;
            }
        }

        /// <summary>
        /// OAuth is checked first, so it would win if both flags were set.
        /// </summary>
        private EPreferredLoginMethod ChooseLoginMethod()
        {
            if (IsOAuthLogin)
            {
                return EPreferredLoginMethod.OAuth;
            }
            if (IsUsernamePasswordLogin)
            {
                return EPreferredLoginMethod.UsernamePassword;
            }
            return EPreferredLoginMethod.None;
        }

        /// <summary>
        /// Endpoint work is stopped first, then disposeHandler, which was passed with every
        /// scheduled state update, then the subscription that feeds them. Only after that are the
        /// handler, client and watcher they use disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CancelEndpointCreation();
                TearDownCurrentEndpoint();

                disposeHandler.Dispose();

                stateSubscription.Dispose();

                handler.Dispose();
                airableClient.Dispose();

                deviceCapabilityWatcher.Dispose();
                if (playlistManager != null && playlistChecker != null)
                {
                    playlistManager.UnRegisterChecker(playlistChecker);
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Pairs the two source states so that a repeat of both can be detected; Equals compares
        /// both fields and treats null as unequal.
        /// </summary>
        private class CombinedInternalState : IEquatable<CombinedInternalState>
        {
            public CombinedInternalState(EDeviceSupportState deviceSupportState, EAirableServiceState airableClientState)
            {
                DeviceSupportState = deviceSupportState;
                AirableClientState = airableClientState;
            }

            public EDeviceSupportState DeviceSupportState { get; }
            public EAirableServiceState AirableClientState { get; }

            public bool Equals(CombinedInternalState other)
            {
                if (other == null)
                {
                    return false;
                }

                return DeviceSupportState == other.DeviceSupportState
                && AirableClientState == other.AirableClientState;
            }
        }
    }
}
