/*
 * Turns the login from a shared credentials-subscription authenticator into TuneIn credentials.
 * The constructor builds that inner authenticator from the same thread and subscription. Login
 * waits for the inner login, passes on any fault, checks that a login result and data came back,
 * and parses the data as JSON. Logout is passed straight to the inner authenticator.
 */
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using Newtonsoft.Json;

namespace CyreTro.TuneIn.MediaEndpoint
{
    public class TuneInCredentialsServiceAuthenticator : IStreamingServiceAuthenticator<TuneInCredentials>
    {
        private readonly IWatchableThread iWatchableThread;
        private readonly ICredentialsServiceSubscription iCredentialsSubscription;
        private readonly CredentialsSubscriptionAuthenticator iSubscriptionAuthenticator;

        public TuneInCredentialsServiceAuthenticator(IWatchableThread aWatchableThread, ICredentialsServiceSubscription aCredentialsSucscription)
        {
            iWatchableThread = aWatchableThread;
            iWatchableThread.Assert();
            iCredentialsSubscription = aCredentialsSucscription;
            iSubscriptionAuthenticator = new CredentialsSubscriptionAuthenticator(iWatchableThread, iCredentialsSubscription);
        }

        public Task<TuneInCredentials> Login(CancellationToken aCancellationToken)
        {
            // With NotOnCanceled, if the inner login is canceled the continuation is skipped and
            // the returned task ends canceled.
            return iSubscriptionAuthenticator.Login(aCancellationToken)
                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        // Rethrowing the AggregateException wraps it again, so callers see it
                        // nested inside the returned task's own AggregateException.
                        throw t.Exception;
                    }

                    Do.Assert(t.Result.LoginResult != null);
                    Do.Assert(t.Result.Data != null);

                    // Data holds a JSON string.
                    return JsonConvert.DeserializeObject<TuneInCredentials>(t.Result.Data);
                }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        public Task Logout(IStreamingServiceCredentials aCredentials, CancellationToken aCancellationToken)
        {
            return iSubscriptionAuthenticator.Logout(aCredentials, aCancellationToken);
        }
    }
}
