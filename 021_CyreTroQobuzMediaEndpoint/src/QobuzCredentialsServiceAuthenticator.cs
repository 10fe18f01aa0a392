using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.Qobuz.MediaEndpoint
{
    /// <summary>
    /// Signs in through the device's credentials service: its login result is the user's auth token, sent with every
    /// request of the session. Each login after the first asks the service to log in again.
    /// </summary>
    public class QobuzCredentialsServiceAuthenticator : IStreamingServiceAuthenticator<QobuzCredentials>
    {
        private readonly CredentialsSubscriptionAuthenticator iSubscriptionAuthenticator;

        public QobuzCredentialsServiceAuthenticator(IWatchableThread aWatchableThread, IRestApi aRestApi, ICredentialsServiceSubscription aCredentialsSubscription)
        {
            iSubscriptionAuthenticator = new CredentialsSubscriptionAuthenticator(aWatchableThread, aCredentialsSubscription);
        }

        public Task<QobuzCredentials> Login(CancellationToken aCancellationToken)
        {
            return iSubscriptionAuthenticator.Login(aCancellationToken).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    throw t.Exception.InnerException;
                }
                return new QobuzCredentials { IsAuthenticated = !string.IsNullOrEmpty(t.Result.LoginResult), UserAuthToken = t.Result.LoginResult };
            }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        public Task Logout(IStreamingServiceCredentials aCredentials, CancellationToken aCancellationToken)
        {
            return iSubscriptionAuthenticator.Logout(aCredentials, aCancellationToken);
        }
    }
}
