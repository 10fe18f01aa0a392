/*
 * Drives one service's OAuth login and creates its endpoint from the current credentials
 * subscription. The constructor keeps the latest subscription in a field and builds one shared
 * credentials stream that switches to each new subscription's credentials; the username, enabled
 * flag and login state are all derived from that stream. Login steps go through a single
 * IOAuthLogin that each new login replaces. Logout, the token calls and CreateEndpoint act on the
 * subscription seen last, so one must have arrived first.
 */
using System;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;
using meldaTo;
using StreamingService.OAuth;

namespace StreamingService
{
    /// <summary>
    /// OAuth login of one service: logins are begun through the factory (their tokens go to the registry, which the
    /// device's subscription picks from), while the login state, username and enabled flag follow the credentials
    /// the current subscription reports.
    /// </summary>
    internal class OAuthStreamingServiceHandler : IOAuthStreamingServiceHandler, IStreamingServiceEndpointFactory, IDisposable
    {
        private readonly ILog log;
        private readonly string serviceId;
        private readonly IOAuthFactory oauthFactory;
        private readonly IServiceEnabledWatcher enabledWatcher;
        private readonly OAuthBackedEndpointFactory endpointFactory;
        private readonly IObservable<IOAuthCredentials> observableCredentials;
        private readonly IDisposable subscriptionWatcher;
        private IOAuthCredentialsSubscription subscription;
        private IOAuthLogin currentLogin;

        /// <summary>
        /// enabledWatcher, when given, owns the enabled flag; otherwise the flag comes from the credentials.
        /// </summary>
        public OAuthStreamingServiceHandler(ILog log,
                                            string serviceId,
                                            IOAuthFactory oauthFactory,
                                            IServiceEnabledWatcher enabledWatcher,
                                            OAuthBackedEndpointFactory endpointFactory,
                                            IObservable<IOAuthCredentialsSubscription> observableSubscription)
        {
            this.log = log;
            this.serviceId = serviceId;
            this.oauthFactory = oauthFactory;
            this.enabledWatcher = enabledWatcher;
            this.endpointFactory = endpointFactory;

            // Only the latest subscription is kept, and Logout, SetLongLivedToken,
            // ForceRefreshToken and CreateEndpoint all read this field.
            subscriptionWatcher = observableSubscription.Subscribe(s => subscription = s);
            // Null while there is no subscription.
            observableCredentials = observableSubscription
                .Select(s => s == null ? Observable.Return<IOAuthCredentials>(null) : s.Credentials.ToObservable().Select(c => c as IOAuthCredentials))
                .Switch()
                .Replay(1)
                .RefCount();
        }

        /// <summary>
        /// Replay(1).RefCount() shares one credentials subscription among all the derived streams
        /// while any of them is observed, and gives a late observer the latest credentials at once.
        /// Missing credentials read as an empty username.
        /// </summary>
        public IObservable<string> CurrentUsername => observableCredentials.Select(c => c?.Username ?? string.Empty).DistinctUntilChanged();

        /// <summary>
        /// An enabled watcher overrides the credentials; when there are no credentials, the flag
        /// reads true.
        /// </summary>
        public IObservable<bool> EnabledState => enabledWatcher?.EnabledState ?? observableCredentials.Select(c => c?.Enabled ?? true).DistinctUntilChanged();

        public IObservable<EOAuthLoginState> State => observableCredentials.Select(StateOf).DistinctUntilChanged();

        private static EOAuthLoginState StateOf(IOAuthCredentials credentials)
        {
            // Null credentials, or a token state not listed here, map to Waiting.
            switch (credentials?.TokenState)
            {
                case EOAuthTokenState.NoToken:
                    return EOAuthLoginState.NoToken;
                case EOAuthTokenState.TokenExpired:
                    return EOAuthLoginState.TokenExpired;
                case EOAuthTokenState.TokenPresent:
                    return EOAuthLoginState.LoggedIn;
                default:
                    return EOAuthLoginState.Waiting;
            }
        }

        public Task<string> GetLoginUrl()
        {
            return NewLogin().GetLoginUrl();
        }

        public Task<LimitedInputFlowDetails> BeginLimitedInputFlow()
        {
            return NewLogin().BeginLimitedInputFlow();
        }

        /// <summary>
        /// Completes the login begun by GetLoginUrl, or a fresh one when none was begun.
        /// </summary>
        public RedirectUrlDetails TryParseRedirectUrl(Uri uri)
        {
            return (currentLogin ?? NewLogin()).TryParseRedirectUrl(uri);
        }

        /// <summary>
        /// A new login replaces (and stops) the previous one.
        /// </summary>
        private IOAuthLogin NewLogin()
        {
            currentLogin?.Dispose();
            currentLogin = oauthFactory.CreateLogin(serviceId);
            return currentLogin;
        }

        public Task Logout()
        {
            log.With(nameof(OAuthStreamingServiceHandler), nameof(Logout)).Write($"{serviceId} => logging out.");
            // Clearing the subscription's credentials ends the login; the state streams then
            // follow whatever credentials the subscription reports next.
            return subscription.Clear();
        }

        public Task SetLongLivedToken(string tokenId, string refreshToken)
        {
            // The cast requires the current subscription to be the concrete
            // OAuthCredentialsSubscription; any other implementation throws InvalidCastException.
            return ((OAuthCredentialsSubscription)subscription).SetLongLivedToken(tokenId, refreshToken);
        }

        public Task ForceRefreshToken()
        {
            // Uses CancellationToken.None, so the caller cannot cancel this call.
            return subscription.GetAccessToken(CancellationToken.None, true);
        }

        public Task<IProxyMediaEndpoint> CreateEndpoint(CancellationToken cancellationToken)
        {
            // The factory reports through callbacks, so a TaskCompletionSource turns them into a
            // task; the Try methods let the first of result, error or cancellation win and ignore
            // the rest.
            var tcs = new TaskCompletionSource<IProxyMediaEndpoint>();
            var cancellationWatcher = cancellationToken.Register(() => tcs.TrySetCanceled());
            // The subscription is read once, so the credentials and the subscription handed to the
            // factory belong together even if a new subscription arrives meanwhile.
            var target = subscription;
            endpointFactory(target.Credentials.Value as IOAuthCredentials, target, cancellationToken, ep => tcs.TrySetResult(ep), ex => tcs.TrySetException(ex));
            // The cancellation registration is released however the task ends.
            tcs.Task.ContinueWith(_ => cancellationWatcher.Dispose());
            return tcs.Task;
        }

        public void Dispose()
        {
            currentLogin?.Dispose();
            // This stops tracking subscriptions; the shared credentials stream drops its own
            // subscription once no observer is left.
            subscriptionWatcher.Dispose();
        }
    }
}
