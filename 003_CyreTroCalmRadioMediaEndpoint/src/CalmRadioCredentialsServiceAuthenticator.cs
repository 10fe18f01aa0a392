/*
 * Turns a generic credentials-subscription login into service-specific credentials. Login
 * delegates to a CredentialsSubscriptionAuthenticator built in the constructor. A thread-pool
 * continuation then reads the returned Data as JSON to decide whether the membership is paid, and
 * packages LoginResult as the session id together with the username given at construction. Logout
 * passes straight through to the same authenticator. The constructor asserts that it runs on the
 * watchable thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.CalmRadio.MediaEndpoint
{
    public class CalmRadioCredentialsServiceAuthenticator : IStreamingServiceAuthenticator<CalmRadioCredentials>
    {
        private readonly IWatchableThread iWatchableThread;
        private readonly ICredentialsServiceSubscription iCredentialsSubscription;
        private readonly CredentialsSubscriptionAuthenticator iSubscriptionAuthenticator;
        private readonly string iUsername;

        public CalmRadioCredentialsServiceAuthenticator(IWatchableThread aWatchableThread,
                                           ICredentialsServiceSubscription aCredentialsSubscription,
                                           string aUsername)
        {
            iWatchableThread = aWatchableThread;
            iWatchableThread.Assert();
            iCredentialsSubscription = aCredentialsSubscription;
            iUsername = aUsername;
            iSubscriptionAuthenticator = new CredentialsSubscriptionAuthenticator(iWatchableThread, iCredentialsSubscription);
        }

        #region IStreamingServiceAuthenticator implementation
        public Task<CalmRadioCredentials> Login(CancellationToken aCancellationToken)
        {
            return iSubscriptionAuthenticator.Login(aCancellationToken)
                .ContinueWith(t =>
                {
                    // Rethrowing the AggregateException makes the returned task fault. Because of
                    // NotOnCanceled, a cancelled login, or a token cancelled before this runs,
                    // leaves the returned task cancelled instead.
                    if (t.IsFaulted)
                        throw t.Exception;

                    Do.Assert(t.Result.LoginResult != null);
                    Do.Assert(t.Result.Data != null);
                    var json = JObject.Parse(t.Result.Data);

                    // Paid only when a "membership" property exists and, lowercased, equals
                    // "active": "Active" gives true; a missing property or "expired" gives false.
                    var isPaid = false;
                    if (json.Property("membership") != null)
                        isPaid = json.Property("membership").Value.ToString().ToLowerInvariant() == "active";
                    return new CalmRadioCredentials
                    {
                        IsAuthenticated = true,
                        SessionId = t.Result.LoginResult,
                        UserId = iUsername,
                        IsPaidSubscription = isPaid
                    };
                }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        public Task Logout(IStreamingServiceCredentials aCredentials, CancellationToken aCancellationToken)
        {
            return iSubscriptionAuthenticator.Logout(aCredentials, aCancellationToken);
        }

        #endregion IStreamingServiceAuthenticator implementation
    }
}
