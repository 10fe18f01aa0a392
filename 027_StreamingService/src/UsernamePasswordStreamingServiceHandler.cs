using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using meldaTo;

namespace StreamingService
{
    /// <summary>
    /// Password login through the device's credentials service: the login state, username and enabled flag follow
    /// the credentials the current subscription reports, and the endpoint is created from them.
    /// </summary>
    internal class UsernamePasswordStreamingServiceHandler : IUsernamePasswordStreamingServiceHandler, IStreamingServiceEndpointFactory, IDisposable
    {
        private readonly ICredentialsVerifier verifier;
        private readonly IServiceEnabledWatcher enabledWatcher;
        private readonly UsernamePasswordBackedEndpointFactory endpointFactory;
        private readonly Func<string, Task> onSuccessfulLogin;
        private readonly Func<string, Task> onSuccessfulLogout;
        private readonly IObservable<IPasswordCredentials> observableCredentials;
        private readonly IDisposable subscriptionWatcher;
        private readonly IDisposable credentialsWatcher;
        private ICredentialsServiceSubscription subscription;
        private IPasswordCredentials credentials;

        /// <summary>
        /// The state of the login being made, for as long as the credentials it began with stand: LoggingIn while the
        /// password is verified, InvalidDetails once it is refused, LoginError once the device refuses the login.
        /// </summary>
        private readonly BehaviorSubject<Tuple<IPasswordCredentials, EUsernamePasswordLoginState>> loginAttempt =
            new BehaviorSubject<Tuple<IPasswordCredentials, EUsernamePasswordLoginState>>(null);

        /// <summary>
        /// enabledWatcher, when given, owns the enabled flag; otherwise the flag comes from the credentials.
        /// </summary>
        public UsernamePasswordStreamingServiceHandler(ILog log,
                                                       ICredentialsVerifier verifier,
                                                       IServiceEnabledWatcher enabledWatcher,
                                                       UsernamePasswordBackedEndpointFactory endpointFactory,
                                                       Func<string, string> credentialDataObfuscator,
                                                       Func<string, Task> onSuccessfulLogin,
                                                       Func<string, Task> onSuccessfulLogout,
                                                       IObservable<ICredentialsServiceSubscription> observableSubscription)
        {
            this.verifier = verifier;
            this.enabledWatcher = enabledWatcher;
            this.endpointFactory = endpointFactory;
            this.onSuccessfulLogin = onSuccessfulLogin;
            this.onSuccessfulLogout = onSuccessfulLogout;

            subscriptionWatcher = observableSubscription.Subscribe(s => subscription = s);
            // Null while there is no subscription.
            observableCredentials = observableSubscription
                .Select(s => s == null ? Observable.Return<IPasswordCredentials>(null) : s.Credentials.ToObservable().Select(c => c as IPasswordCredentials))
                .Switch()
                .Replay(1)
                .RefCount();
            credentialsWatcher = observableCredentials.Subscribe(c =>
            {
                credentials = c;
                log.With(nameof(UsernamePasswordStreamingServiceHandler), "Credentials")
                   .Write($"user: {c?.Username}, enabled: {c?.Enabled}, status: {c?.Status}, data: {credentialDataObfuscator(c?.Data)}");
            });
        }

        public IObservable<string> CurrentUsername => observableCredentials.Select(c => c?.Username ?? string.Empty).DistinctUntilChanged();

        public IObservable<bool> EnabledState => enabledWatcher?.EnabledState ?? observableCredentials.Select(c => c?.Enabled ?? true).DistinctUntilChanged();

        public IObservable<EUsernamePasswordLoginState> State =>
            observableCredentials.CombineLatest(loginAttempt, (c, attempt) => attempt != null && attempt.Item1 == c ? attempt.Item2 : StateOf(c)).DistinctUntilChanged();

        /// <summary>
        /// No subscription yet: Waiting. No username: NoDetails. Data from the device: LoggedIn. A device status
        /// without data is its login error; neither means the device is still logging in.
        /// </summary>
        private static EUsernamePasswordLoginState StateOf(IPasswordCredentials credentials)
        {
            if (credentials == null)
                return EUsernamePasswordLoginState.Waiting;
            if (string.IsNullOrEmpty(credentials.Username))
                return EUsernamePasswordLoginState.NoDetails;
            if (!string.IsNullOrEmpty(credentials.Data))
                return EUsernamePasswordLoginState.LoggedIn;
            if (!string.IsNullOrEmpty(credentials.Status))
                return EUsernamePasswordLoginState.LoginError;
            return EUsernamePasswordLoginState.LoggingIn;
        }

        /// <summary>
        /// Verified first unless told not to; a refused password ends in InvalidDetails and is not handed on, a login the
        /// device refuses in LoginError.
        /// </summary>
        public async Task<bool> Login(string username, string password, bool verifyFirst = true)
        {
            var target = subscription;
            var seen = credentials;
            if (verifyFirst)
            {
                loginAttempt.OnNext(Tuple.Create(seen, EUsernamePasswordLoginState.LoggingIn));
                if (!await verifier.Verify(username, password))
                {
                    loginAttempt.OnNext(Tuple.Create(seen, EUsernamePasswordLoginState.InvalidDetails));
                    return false;
                }
            }
            try
            {
                await target.Set(username, password);
            }
            catch
            {
                loginAttempt.OnNext(Tuple.Create(seen, EUsernamePasswordLoginState.LoginError));
                throw;
            }
            await onSuccessfulLogin(username);
            return true;
        }

        public Task Relogin()
        {
            return subscription.ReLogin();
        }

        public async Task Logout()
        {
            var username = subscription.Credentials.Value.Username;
            await subscription.Clear();
            await onSuccessfulLogout(username);
        }

        public Task<bool> Verify(string username, string password)
        {
            return verifier.Verify(username, password);
        }

        public Task<IProxyMediaEndpoint> CreateEndpoint(CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<IProxyMediaEndpoint>();
            var cancellationWatcher = cancellationToken.Register(() => tcs.TrySetCanceled());
            var target = subscription;
            endpointFactory(target.Credentials.Value as IPasswordCredentials, target, cancellationToken, ep => tcs.TrySetResult(ep), ex => tcs.TrySetException(ex));
            tcs.Task.ContinueWith(_ => cancellationWatcher.Dispose());
            return tcs.Task;
        }

        public void Dispose()
        {
            credentialsWatcher.Dispose();
            subscriptionWatcher.Dispose();
            loginAttempt.Dispose();
            verifier.Dispose();
        }
    }
}
