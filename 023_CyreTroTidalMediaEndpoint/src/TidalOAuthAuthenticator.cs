using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.Tidal.MediaEndpoint
{
    /// <summary>
    /// Logs in with the access token the OAuth credentials subscription holds: the service's session for that token gives
    /// the user and country. A session asks to log in again only when the service refused its token, so every login after
    /// the first asks the subscription for a refreshed token.
    /// </summary>
    public class TidalOAuthAuthenticator : IStreamingServiceAuthenticator<TidalCredentials>
    {
        private readonly IRestApi iRestApi;
        private readonly IOAuthCredentialsSubscription iSubscription;
        private int iLogins;

        public TidalOAuthAuthenticator(IRestApi aRestApi, IOAuthCredentialsSubscription aSubscription)
        {
            iRestApi = aRestApi;
            iSubscription = aSubscription;
        }

        public async Task<TidalCredentials> Login(CancellationToken aCancellationToken)
        {
            var accessToken = await iSubscription.GetAccessToken(aCancellationToken, Interlocked.Increment(ref iLogins) > 1);
            var request = RestRequest.Get().WithUrl("sessions").AddHeader("Authorization", "Bearer " + accessToken);
            var response = await iRestApi.ExecuteRaw(request, aCancellationToken);
            var credentials = TidalCredentials.FromJsonStream(response.Body);
            credentials.TokenType = ETidalCredentialType.OAuthToken;
            credentials.AccessToken = accessToken;
            return credentials;
        }

        /// <summary>
        /// Logging out clears the subscription's token.
        /// </summary>
        public Task Logout(IStreamingServiceCredentials aCredentials, CancellationToken aCancellationToken)
        {
            return iSubscription.Clear();
        }
    }
}
