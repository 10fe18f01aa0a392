/*
 * Runs an Airable-backed streaming service that supports only OAuth login. Device capability state
 * and client state are paired with CombineLatest, and each pair is scheduled on the watchable
 * thread. There OnStateChanged skips repeats, tears down any endpoint and maps the pair to a
 * service state, creating an endpoint through the OAuth login handler once signed in. If the
 * configured login method is not OAuth, every device-supported state ends as Unsupported. The
 * OAuth handler also provides the username, login state and Logout, and Dispose releases endpoint
 * work before the subscription and the objects it uses.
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
    internal class AirableOAuthBackedStreamingService : StreamingServiceBase
    {
        /// <summary>
        /// Optional hook from the construction params for building the OAuth login handler; without
        /// it, the constructor creates AirableOAuthLoginHandler from the client and the OAuth
        /// endpoint factory.
        /// </summary>
        public delegate AirableOAuthLoginHandler LoginHandlerFactory(IAirableClient client, OAuthBackedEndpointFactory endpointFactory);

        private readonly AirableOAuthLoginHandler handler = null;

        private readonly Func<string, Task> onSuccessfulLogout;
        private readonly IDeviceCapabilityWatcher deviceCapabilityWatcher;
        private readonly IWatchableThread thread;
        private readonly IAirableClient airableClient;
        private readonly IDisposable stateSubscription;
        private readonly DisposeHandler disposeHandler;
        private readonly IMediaEndpointPlaylistManager playlistManager;
        private readonly IMediaEndpointPlaylistsChecker playlistChecker;

        /// <summary>
        /// Combined state last handled. It starts null, and Equals(null) is false, so the first
        /// pair always goes through.
        /// </summary>
        private CombinedInternalState currentState;

        public AirableOAuthBackedStreamingService(string serviceId,
                                                  string airableServiceId,
                                                  ILog log,
                                                  IWatchableThread thread,
                                                  IMediaEndpointPlaylistManager playlistManager,
                                                  AirableBackedStreamingServiceConstructionParams constructionParams,
                                                  IAirableClient airableClient,
                                                  IDeviceCapabilityWatcher deviceCapabilityWatcher)
            : base(log, constructionParams)
        {
            this.thread = thread;
            this.airableClient = airableClient;
            this.playlistManager = playlistManager;
            this.deviceCapabilityWatcher = deviceCapabilityWatcher;
            this.onSuccessfulLogout = constructionParams.OnSuccessfulLogout;
            AirableServiceId = airableServiceId;
            // Both flags come from one configured method, so they never both hold; only
            // IsOAuthLogin lets the service past ChooseLoginMethod below.
            IsOAuthLogin = constructionParams.ServiceLoginMethod == EPreferredLoginMethod.OAuth;
            IsUsernamePasswordLogin = constructionParams.ServiceLoginMethod == EPreferredLoginMethod.UsernamePassword;

            PreferredLoginMethod = Observable.Return(constructionParams.ServiceLoginMethod);

            disposeHandler = new DisposeHandler();
            currentState = null;

            // A checker is made and registered only when a playlist manager is given; Dispose
            // unregisters it under the same condition.
            if (playlistManager != null)
            {
                playlistChecker = new AirablePlaylistChecker(ServiceId, new TagManager());
                playlistManager.RegisterChecker(playlistChecker);
            }

            // Assigned before subscribing, so CreateEndpoint(handler) finds it set even if the
            // sources emit straight away.
            handler = constructionParams.OAuthLoginHandlerFactory?.Invoke(airableClient, constructionParams.OAuthBackedEndpointFactory) ?? new AirableOAuthLoginHandler(airableClient, constructionParams.OAuthBackedEndpointFactory);

            // A pair appears once both sources have emitted, and again whenever either changes.
            // Processing is moved to the watchable thread, tied to disposeHandler, so state
            // handling and endpoint work happen there and not on the source's thread.
            stateSubscription = deviceCapabilityWatcher.State.CombineLatest(airableClient.State,
                                        (deviceSupportState, airableClientState)
                                        =>
                                        {
                                            return new CombinedInternalState(deviceSupportState, airableClientState);
                                        })
            .Subscribe(
                x =>
                {
                    thread.ScheduleWhenNotDisposed(disposeHandler,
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

        public override IObservable<EPreferredLoginMethod> PreferredLoginMethod { get; }

        public override IObservable<string> CurrentUsername => handler.CurrentUsername;

        public override IOAuthStreamingServiceHandler OAuthHandler => handler;

        public override IObservable<EOAuthLoginState> OAuthLoginState =>
            handler.State;

        /// <summary>
        /// Hands back the handler's own task. onSuccessfulLogout runs afterwards only if that task
        /// ran to completion, and the returned task does not include it.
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
        /// Handles each combined pair on the watchable thread. The pair is stored before anything
        /// else, so a pair whose handling throws is logged, not rethrown, and not retried until the
        /// pair changes.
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

                // A changed pair always removes the pending and current endpoint first; a new one
                // is built only on SignedIn.
                CancelEndpointCreation();
                TearDownCurrentEndpoint();

                // Device problems decide before the client state; for example, (NotAssociated,
                // SignedIn) moves to NotAssociated and returns without a login check.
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

                EPreferredLoginMethod activeLoginMethod = ChooseLoginMethod();
                // UsernamePassword and None both land in default, so a service configured for
                // either shows Unsupported whatever the client state.
                switch (activeLoginMethod)
                {
                    case EPreferredLoginMethod.OAuth: OnInternalOAuthAirableStateChanged(newState.AirableClientState); break;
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
        /// Maps client states onto the OAuth service states: New is an OAuth login error, and
        /// UsernamePasswordRequired asks for OAuth login with the not-logged-in text. A value
        /// without a case leaves the service state untouched after the caller's teardown.
        /// </summary>
        private void OnInternalOAuthAirableStateChanged(EAirableServiceState airableState)
        {
            switch (airableState)
            {
                case EAirableServiceState.Initialising:
                case EAirableServiceState.Subscribing:
                    MoveToState(EStreamingServiceState.Busy,
                        StatusLocalisation.Subscribing());
                    break;
                case EAirableServiceState.New:
                    MoveToState(EStreamingServiceState.OAuthLoginError,
                        StatusLocalisation.InternalError());
                    break;
                case EAirableServiceState.UsernamePasswordRequired:
                    MoveToState(EStreamingServiceState.OAuthLogin,
                        StatusLocalisation.NotLoggedIn());
                    break;
#pragma warning disable CS0618
                case EAirableServiceState.UnauthenticatedFromRemote:
                    Do.Assert(false);
                    break;
#pragma warning restore CS0618
                case EAirableServiceState.SignedIn:
                    CreateEndpoint(handler);
                    break;
            }
        }

        /// <summary>
        /// Checks OAuth before username/password; with method OAuth it returns OAuth, and with None
        /// it returns None.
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
        /// Stops endpoint work, then disposes disposeHandler and the subscription that schedules
        /// through it. Next come the handler, client and watcher, and last the checker is
        /// unregistered if one was made.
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
        }

        /// <summary>
        /// Value pair used only for change detection; it is equal when both the device and client
        /// states match, and never equal to null.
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
