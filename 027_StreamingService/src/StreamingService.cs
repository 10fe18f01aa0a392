/*
 * Defines construction parameters and two StreamingServiceBase implementations, one for
 * username/password login and one for OAuth, that share the same design. Each service watches the
 * room's device capability, and when the device reports an available credentials or OAuth service
 * it creates a subscription and pushes it into a BehaviorSubject that its handler was given at
 * construction. Capability state, the handler's enabled state and the handler's login state are
 * merged with CombineLatest into one value type, and OnStateChanged maps each distinct value to
 * either endpoint creation or a localised status. Dispose releases the endpoint, watchers,
 * subscription, handler and subjects in a fixed order.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using meldaTo;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using StreamingService.OAuth;

namespace StreamingService {
    /// <summary>
    /// Shared base for both parameter types, holding the service id and localisation that
    /// StreamingServiceBase reads back as ServiceId and StatusLocalisation.
    /// </summary>
    public abstract class StreamingServiceConstructionParams2 {
        public StreamingServiceConstructionParams2(string serviceId, IStreamingServiceStatusLocalisation statusLocalisation) {
            ServiceId = serviceId;
            StatusLocalisation = statusLocalisation;
        }

        public string ServiceId { get; }
        public IStreamingServiceStatusLocalisation StatusLocalisation { get; }

        /// <summary>
        /// Shared no-op callbacks that return an already completed task, so a params object that
        /// never sets OnSuccessfulLogin or OnSuccessfulLogout still passes a callable delegate to
        /// the handler.
        /// </summary>
        private static readonly Func<string, Task> kDefaultOnLoginAction = _ => Task.CompletedTask;
        private static readonly Func<string, Task> kDefaultOnLogoutAction = _ => Task.CompletedTask;

        public Func<string, Task> OnSuccessfulLogin { get; set; } = kDefaultOnLoginAction;
        public Func<string, Task> OnSuccessfulLogout { get; set; } = kDefaultOnLogoutAction;
    }

    /// <summary>
    /// EndpointFactory and CredentialsVerifierFactory are read in the service constructor, so both
    /// must be set before the service is built; CredentialsVerifierFactory is invoked there exactly
    /// once.
    /// </summary>
    public class UsernamePasswordBackedStreamingServiceConstructionParams : StreamingServiceConstructionParams2 {
        private static readonly Func<string, string> kDefaultCredentialDataObfuscator = s => s;

        public UsernamePasswordBackedStreamingServiceConstructionParams(string serviceId, IStreamingServiceStatusLocalisation statusLocalisation) : base(serviceId, statusLocalisation) {}

        public UsernamePasswordBackedEndpointFactory EndpointFactory { get; set; }

        public Func<ICredentialsVerifier> CredentialsVerifierFactory { get; set; }

        /* Optional Parameters */

        public Func<string, string> DSCredentialDataObfuscator { get; set; } = kDefaultCredentialDataObfuscator;
    }

    /// <summary>
    /// Wires device capability, a credentials subscription and a
    /// UsernamePasswordStreamingServiceHandler into the base class's endpoint and status handling.
    /// </summary>
    internal class UsernamePasswordBackedStreamingService : StreamingServiceBase {
        public UsernamePasswordBackedStreamingService(
            ILog log,
            IObservable<IStandardRoom> observableRoom,
            SourceSelectionPolicyDelegate sourceSelectionPolicy,
            UsernamePasswordBackedStreamingServiceConstructionParams constructionParams,
            IMediaEndpointPlaylistManager playlistManager,
            IMediaEndpointPlaylistsChecker playlistChecker) : base(log, constructionParams) {
            // Both subjects start empty (null subscription, login unsupported) and are only filled
            // once OnCapabilityStateChanged sees an available device with a credentials service.
            observableSubscription = new BehaviorSubject<ICredentialsServiceSubscription>(null);
            observableSupportsLogin = new BehaviorSubject<bool>(false);
            deviceCapabilityWatcher = new CredentialsServiceCapabilityWatcher(log, observableRoom, sourceSelectionPolicy);
            // Subscribed before the handler is created; this works because
            // OnCapabilityStateChanged never touches handler, and cancellationTokenSource is a
            // field initializer, which runs before the base constructor and this body.
            capabilityStateWatcher  = deviceCapabilityWatcher.State.Subscribe(OnCapabilityStateChanged);

            // The handler receives observableSubscription itself, so every subscription that
            // OnCapabilityStateChanged publishes or clears reaches the handler through that
            // subject.
            handler = new UsernamePasswordStreamingServiceHandler(
                log,
                constructionParams.CredentialsVerifierFactory(),
                null,
                constructionParams.EndpointFactory,
                constructionParams.DSCredentialDataObfuscator,
                constructionParams.OnSuccessfulLogin,
                constructionParams.OnSuccessfulLogout,
                observableSubscription);

            // CombineLatest emits only after each of the three sources has produced a value, and
            // then again on every later value from any of them, each time building a fresh
            // CombinedComponentState.
            stateWatcher = Observable.CombineLatest(
                    deviceCapabilityWatcher.State,
                    handler.EnabledState,
                    handler.State,
                    (dvState, enabledState, state) => new CombinedComponentState(dvState, enabledState, state))
                .Subscribe(OnStateChanged);

            StartWatchingForUsernameChanges();

            this.playlistManager = playlistManager;
            this.playlistChecker = playlistChecker;
            // The checker is registered only when both collaborators are non-null; Dispose
            // unregisters it under the same condition.
            if (playlistManager != null && playlistChecker != null) {
                playlistManager.RegisterChecker(playlistChecker);
            }
        }

        public override IObservable<EDeviceSupportState> DeviceSupportState => deviceCapabilityWatcher.State;

        public override IObservable<bool> SupportsUsernamePasswordLogin => observableSupportsLogin;

        public override IUsernamePasswordStreamingServiceHandler UsernamePasswordHandler => handler;

        /// <summary>
        /// Observable.Return emits this single fixed value and then completes.
        /// </summary>
        public override IObservable<EPreferredLoginMethod> PreferredLoginMethod => Observable.Return(EPreferredLoginMethod.UsernamePassword);

        public override IObservable<EUsernamePasswordLoginState> UsernamePasswordLoginState {
            get { return handler.State; }
        }

        public override IObservable<string> CurrentUsername {
            get { return handler.CurrentUsername; }
        }

        public override Task Logout() {
            return handler.Logout();
        }

        /// <summary>
        /// The endpoint is cancelled and torn down first, then the pending capability lookup is
        /// dropped, so no late callback can publish into subjects that are about to be disposed.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                CancelEndpointCreation();
                TearDownCurrentEndpoint();

                cancellationTokenSource.Dispose();

                credentialsServiceWatcher?.Dispose();
                credentialsServiceWatcher = null;

                // Null is published before the old subscription is disposed, so the handler moves
                // off the subscription before it is released.
                ICredentialsServiceSubscription localSubscription = observableSubscription.Value;
                if (localSubscription != null) {
                    observableSubscription.OnNext(null);
                    localSubscription.Dispose();
                }

                // stateWatcher goes before handler so OnStateChanged stops receiving values from
                // the handler's observables before the handler is disposed.
                stateWatcher.Dispose();
                handler.Dispose();
                observableSubscription.Dispose();
                capabilityStateWatcher.Dispose();
                deviceCapabilityWatcher.Dispose();
                observableSupportsLogin.Dispose();

                if (playlistManager != null && playlistChecker != null) {
                    playlistManager.UnRegisterChecker(playlistChecker);
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs on every capability change: it clears the published login support and subscription,
        /// drops any pending lookup, and only then may start a new lookup for the new state.
        /// </summary>
        private void OnCapabilityStateChanged(EDeviceSupportState state) {
            cancellationTokenSource.Reset();

            // The old subscription is captured first, because publishing null below replaces the
            // subject's Value.
            var previousSubscription = observableSubscription.Value;

            observableSupportsLogin.OnNext(false);
            observableSubscription.OnNext(null);
            credentialsServiceWatcher?.Dispose();
            credentialsServiceWatcher = null;
            previousSubscription?.Dispose();

            // Both conditions are needed; for any other state, or with no credentials service, the
            // method ends with login support false and no subscription.
            if (state == EDeviceSupportState.Available && deviceCapabilityWatcher.HasCredentialsService) {
                var token = cancellationTokenSource.Token;

                // This is either going to come straight back as false, or get confirmed as false once
                // the device has returned details of its related service
                credentialsServiceWatcher = deviceCapabilityWatcher.CredentialsService.ToObservable().Subscribe(proxyHolder => {
                    // A holder with a null Value publishes nothing, leaving the false/null values
                    // set above in place.
                    var proxy = proxyHolder.Value;
                    if (proxy != null) {
                        // Create possibly async, make sure we are still valid

                        proxy.Create(ServiceId, subscription => {
                            // The token captured before the lookup lets a Create callback that
                            // arrives after a later capability change be detected; in that case
                            // the subscription is disposed instead of published.
                            if (token.IsCancellationRequested == false) {
                                var castSubscription = subscription as ICredentialsServiceSubscription;
                                Do.Assert(castSubscription != null, "Null or wrong type of subscription");
                                observableSupportsLogin.OnNext(true);
                                observableSubscription.OnNext(castSubscription);
                            }
                            else {
                                subscription.Dispose();
                            }
                        });

                    }
                });
            }
        }

        /// <summary>
        /// Snapshot of the three combined inputs; Equals compares all three fields so
        /// OnStateChanged can skip repeats.
        /// </summary>
        private class CombinedComponentState : IEquatable<CombinedComponentState> {
            public CombinedComponentState(EDeviceSupportState deviceSupportState, bool isServiceEnabled, EUsernamePasswordLoginState loginState) {
                DeviceSupportState = deviceSupportState;
                IsServiceEnabled = isServiceEnabled;
                LoginState = loginState;
            }

            public EDeviceSupportState DeviceSupportState { get; }
            public bool IsServiceEnabled { get; }
            public EUsernamePasswordLoginState LoginState { get; }

            /// <summary>
            /// Returns false for null, so the first value compared against the initially null
            /// currentState always counts as a change.
            /// </summary>
            public bool Equals(CombinedComponentState other) {
                if (other == null) {
                    return false;
                }
                return DeviceSupportState == other.DeviceSupportState
                       && IsServiceEnabled == other.IsServiceEnabled
                       && LoginState == other.LoginState;
            }
        }

        /// <summary>
        /// Maps each distinct combined state to a status or to endpoint creation. Example:
        /// Available, enabled, login moving Waiting to LoggedIn gives a new state, so the old
        /// endpoint work is cancelled and CreateEndpoint(handler) runs; if enabled then turns
        /// false, the endpoint is torn down and the state becomes Disabled.
        /// </summary>
        private void OnStateChanged(CombinedComponentState state) {
            try {
                // CombineLatest can re-emit an equal combination when one source repeats a value;
                // skipping it avoids tearing down and rebuilding a working endpoint.
                if (state.Equals(currentState)) {
                    return;
                }

                currentState = state;
                // Each real change starts from no endpoint, so only the LoggedIn branch below
                // leaves an endpoint being built.
                CancelEndpointCreation();
                TearDownCurrentEndpoint();

                // When this returns false the method stops here without calling MoveToState.
                if (!CheckDeviceSupportsService(state.DeviceSupportState)) {
                    return;
                }

                // NotSupported is checked before the enabled flag, so a service that is both
                // unsupported and disabled reports Unsupported.
                if (state.LoginState == EUsernamePasswordLoginState.NotSupported) {
                    MoveToState(EStreamingServiceState.Unsupported, StatusLocalisation.Unsupported());
                }
                else if (!state.IsServiceEnabled) {
                    MoveToState(EStreamingServiceState.Disabled, StatusLocalisation.ServiceDisabled());
                }
                else {
                    // Waiting and LoggingIn both show as Busy; NoDetails and InvalidDetails share
                    // UPLogin and differ only in message.
                    switch (state.LoginState) {
                        case EUsernamePasswordLoginState.LoggedIn:
                            CreateEndpoint(handler);
                            break;
                        case EUsernamePasswordLoginState.NoDetails:
                            MoveToState(EStreamingServiceState.UPLogin, StatusLocalisation.NotLoggedIn());
                            break;
                        case EUsernamePasswordLoginState.InvalidDetails:
                            MoveToState(EStreamingServiceState.UPLogin, StatusLocalisation.InvalidLogin());
                            break;
                        case EUsernamePasswordLoginState.Waiting:
                        case EUsernamePasswordLoginState.LoggingIn:
                            MoveToState(EStreamingServiceState.Busy, StatusLocalisation.LoggingIn());
                            break;
                        case EUsernamePasswordLoginState.LoginError:
                            MoveToState(EStreamingServiceState.UPLoginError, StatusLocalisation.LoginError(string.Empty));
                            break;
                    }
                }
            }
            catch (Exception e) {
                // Any exception from the steps above is logged and reported as Busy with an
                // internal error message rather than escaping the Rx subscription.
                Log.With(nameof(StreamingService), nameof(OnStateChanged)).Write("Failed to calculate state changes. Something went wrong internally.", e);
                MoveToState(EStreamingServiceState.Busy, StatusLocalisation.InternalError());
            }
        }

        private readonly CredentialsServiceCapabilityWatcher         deviceCapabilityWatcher;
        private readonly IDisposable                                 capabilityStateWatcher;
        /// <summary>
        /// Reset at the start of each capability change; its token is captured per lookup.
        /// </summary>
        private readonly ResetableCancellationTokenSource            cancellationTokenSource = new ResetableCancellationTokenSource();
        private readonly BehaviorSubject<ICredentialsServiceSubscription> observableSubscription;
        private readonly UsernamePasswordStreamingServiceHandler handler;
        private readonly IDisposable                                 stateWatcher;
        private readonly BehaviorSubject<bool>                       observableSupportsLogin;
        private readonly IMediaEndpointPlaylistManager               playlistManager;
        private readonly IMediaEndpointPlaylistsChecker              playlistChecker;
        /// <summary>
        /// Last combination handled by OnStateChanged; null until the first emission.
        /// </summary>
        private          CombinedComponentState                      currentState;
        /// <summary>
        /// Pending capability lookup; replaced on each capability change and disposed in Dispose.
        /// </summary>
        private          IDisposable                                 credentialsServiceWatcher;
    }

    public class OAuthBackedStreamingServiceConstructionParams : StreamingServiceConstructionParams2 {
        public OAuthBackedStreamingServiceConstructionParams(
            string serviceId,
            IStreamingServiceStatusLocalisation statusLocalisation) : base(serviceId, statusLocalisation) { }

        public OAuthBackedEndpointFactory EndpointFactory { get; set; }
    }

    /// <summary>
    /// OAuth counterpart of the username/password service, using OAuthStreamingServiceHandler and
    /// an IOAuthFactory to build credentials subscriptions.
    /// </summary>
    internal class OAuthBackedStreamingService : StreamingServiceBase {
        public OAuthBackedStreamingService(
            ILog log,
            IOAuthFactory oauthFactory,
            IObservable<IStandardRoom> observableRoom,
            SourceSelectionPolicyDelegate sourceSelectionPolicy,
            OAuthBackedStreamingServiceConstructionParams constructionParams,
            IMediaEndpointPlaylistManager playlistManager,
            IMediaEndpointPlaylistsChecker playlistChecker) : base(log, constructionParams) {
            this.oauthFactory = oauthFactory;

            deviceCapabilityWatcher  = new OAuthServiceCapabilityWatcher(log, observableRoom, sourceSelectionPolicy);
            observableSubscription   = new BehaviorSubject<IOAuthCredentialsSubscription>(null);
            observableSupportsLogin = new BehaviorSubject<bool>(false);

            // Subscribed before the handler exists; OnCapabilityStateChanged here uses only the
            // watcher, subjects and oauthFactory, which are all assigned above.
            capabilityStateWatcher  = deviceCapabilityWatcher.State.Subscribe(OnCapabilityStateChanged);

            // As with the username/password service, the handler shares observableSubscription and
            // sees each subscription change through it.
            handler = new OAuthStreamingServiceHandler(log, ServiceId, oauthFactory, null, constructionParams.EndpointFactory, observableSubscription);

            stateWatcher = Observable.CombineLatest(
                    deviceCapabilityWatcher.State,
                    handler.EnabledState,
                    handler.State,
                    (dvState, enabledState, loginState) => new CombinedComponentState(dvState, enabledState, loginState))
                .Subscribe(OnStateChanged);

            StartWatchingForUsernameChanges();

            this.playlistManager = playlistManager;
            this.playlistChecker = playlistChecker;
            if (playlistManager != null && playlistChecker != null) {
                playlistManager.RegisterChecker(playlistChecker);
            }
        }

        public override IObservable<EDeviceSupportState> DeviceSupportState => deviceCapabilityWatcher.State;

        public override IObservable<bool> SupportsOAuthLogin => observableSupportsLogin;

        public override IObservable<EPreferredLoginMethod> PreferredLoginMethod => Observable.Return(EPreferredLoginMethod.OAuth);

        public override IOAuthStreamingServiceHandler OAuthHandler => handler;

        public override IObservable<EOAuthLoginState> OAuthLoginState {
            get { return handler.State; }
        }

        public override IObservable<string> CurrentUsername {
            get { return handler.CurrentUsername; }
        }

        public override Task Logout() {
            return handler.Logout();
        }

        /// <summary>
        /// Same reset order as the username/password version: drop the pending lookup, publish
        /// false and null, then dispose the previous subscription.
        /// </summary>
        private void OnCapabilityStateChanged(EDeviceSupportState state) {
            var previousSubscription = observableSubscription.Value;

            oauthServiceWatcher?.Dispose();
            oauthServiceWatcher = null;

            observableSupportsLogin.OnNext(false);
            observableSubscription.OnNext(null);

            previousSubscription?.Dispose();

            // With no available device or no OAuth service, login support stays false and the
            // subscription stays null.
            if (state == EDeviceSupportState.Available && deviceCapabilityWatcher.HasOAuthService) {
                // This is either going to come straight back as false, or get confirmed as false once
                // the device has returned details of its related service
                oauthServiceWatcher = deviceCapabilityWatcher.OAuthService.ToObservable().Subscribe(proxyHolder => {
                    var proxy = proxyHolder.Value;
                    if (proxy != null) {
                        // A subscription is created only when the proxy lists this ServiceId; for
                        // example, a proxy listing other ids leaves SupportsOAuthLogin false.
                        if (proxy.SupportedServiceIds.Contains(ServiceId)) {
                            // The as cast yields null for a result of another type, which the
                            // assertion below reports before publishing.
                            var newSubscription = oauthFactory.CreateCredentialsSubscription(ServiceId, proxy) as IOAuthCredentialsSubscription;
                            Do.Assert(newSubscription != null, "Failed to construct the subscruption of a desired type");

                            observableSupportsLogin.OnNext(true);
                            observableSubscription.OnNext(newSubscription);
                        }

                    }
                });
            }
        }

        /// <summary>
        /// Snapshot of capability, enabled flag and OAuth login state, compared field by field to
        /// detect repeats.
        /// </summary>
        private class CombinedComponentState : IEquatable<CombinedComponentState> {
            public CombinedComponentState(EDeviceSupportState deviceSupportState, bool isServiceEnabled, EOAuthLoginState oauthState) {
                DeviceSupportState = deviceSupportState;
                IsServiceEnabled = isServiceEnabled;
                OAuthState = oauthState;
            }

            public EDeviceSupportState DeviceSupportState { get; }
            public bool IsServiceEnabled { get; }
            public EOAuthLoginState OAuthState { get; }

            public bool Equals(CombinedComponentState other) {
                if (other == null) {
                    return false;
                }
                return DeviceSupportState == other.DeviceSupportState
                    && IsServiceEnabled == other.IsServiceEnabled
                    && OAuthState == other.OAuthState;
            }
        }

        /// <summary>
        /// Same flow as the username/password OnStateChanged: skip repeats, cancel and tear down,
        /// then choose a status or build the endpoint.
        /// </summary>
        private void OnStateChanged(CombinedComponentState state) {
            try {
                if (state.Equals(currentState)) {
                    return;
                }

                currentState = state;
                CancelEndpointCreation();
                TearDownCurrentEndpoint();

                if (!CheckDeviceSupportsService(state.DeviceSupportState)) {
                    return;
                }

                // NotSupported takes precedence over the enabled flag.
                if (state.OAuthState == EOAuthLoginState.NotSupported) {
                    MoveToState(EStreamingServiceState.Unsupported, StatusLocalisation.Unsupported());
                }
                else if (!state.IsServiceEnabled) {
                    MoveToState(EStreamingServiceState.Disabled, StatusLocalisation.ServiceDisabled());
                }
                else {
                    // Only LoggedIn builds an endpoint; TokenExpired is reported as a login error,
                    // while NoToken asks for a login.
                    switch (state.OAuthState) {
                    case EOAuthLoginState.Waiting:
                        MoveToState(EStreamingServiceState.Busy, StatusLocalisation.LoggingIn());
                        break;
                    case EOAuthLoginState.NoToken:
                        MoveToState(EStreamingServiceState.OAuthLogin, StatusLocalisation.OAuthNotLoggedIn());
                        break;
                    case EOAuthLoginState.TokenExpired:
                        MoveToState(EStreamingServiceState.OAuthLoginError, StatusLocalisation.OAuthTokenExpired());
                        break;
                    case EOAuthLoginState.LoggedIn:
                        CreateEndpoint(handler);
                        break;
                    }
                }
            }
            catch (Exception e) {
                Log.With(nameof(StreamingService), nameof(OnStateChanged)).Write("Failed to calculate state changes. Something went wrong internally.", e);
                MoveToState(EStreamingServiceState.Busy, StatusLocalisation.InternalError());
            }
        }

        /// <summary>
        /// Cancels and tears down the endpoint before dropping the lookup and clearing the
        /// subscription, so no late result is published during disposal.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                CancelEndpointCreation();
                TearDownCurrentEndpoint();

                oauthServiceWatcher?.Dispose();
                oauthServiceWatcher = null;

                // Null is published first so the handler stops using the subscription before it is
                // disposed.
                IOAuthCredentialsSubscription localSubscription = observableSubscription.Value;
                if (localSubscription != null) {
                    observableSubscription.OnNext(null);
                    localSubscription.Dispose();
                }

                // The checker is unregistered under the same non-null condition used when it was
                // registered.
                if (playlistManager != null && playlistChecker != null) {
                    playlistManager.UnRegisterChecker(playlistChecker);
                }

                stateWatcher.Dispose();
                handler.Dispose();
                observableSubscription.Dispose();
                capabilityStateWatcher.Dispose();
                deviceCapabilityWatcher.Dispose();
                observableSupportsLogin.Dispose();
            }

            base.Dispose(disposing);
        }

        private readonly OAuthServiceCapabilityWatcher deviceCapabilityWatcher;
        private readonly IDisposable                   capabilityStateWatcher;
        private readonly BehaviorSubject<IOAuthCredentialsSubscription> observableSubscription;
        private readonly OAuthStreamingServiceHandler  handler;
        private readonly IDisposable                   stateWatcher;
        private readonly BehaviorSubject<bool>         observableSupportsLogin;
        private readonly IOAuthFactory                 oauthFactory;
        private readonly IMediaEndpointPlaylistManager playlistManager;
        private readonly IMediaEndpointPlaylistsChecker playlistChecker;
        /// <summary>
        /// Null until the first combined state; compared in OnStateChanged to skip repeats.
        /// </summary>
        private          CombinedComponentState        currentState;
        /// <summary>
        /// Pending OAuth service lookup; replaced on each capability change and disposed in
        /// Dispose.
        /// </summary>
        private          IDisposable                   oauthServiceWatcher;
    }
}
