using CyreTro.Os.JalleNex.Authentication;
using bravarex.Core.Account.Store;
using linnCrashReport.Interfaces;
using CyreTro.Os.App;
using CyreTro.Os.App.HttpClients;
using CyreTro.Os.JalleNex.Endpoint;
using meldaTo;
using lorbeTor.JalleNex.Authentication;
using MvvmCross;

namespace bravarex.Core.Account
{
    /// <summary>
    /// Class which exposes functions for using and managing the CyreTro JalleNexAuthentication
    /// </summary>
    public class AccountManager : IAccountManager
    {
        public const string kBetaManageSystemsUri = "https://www-sys.vendor.example/account/music-systems";
        /// <summary>
        /// {0} is filled with a system serial; formatting with "1234" gives
        /// ".../music-systems/serial/1234".
        /// </summary>
        public const string kBetaManageSystemsSpecificSystemUriFormatString = "https://www-sys.vendor.example/account/music-systems/serial/{0}";

        public const string kBetaLinnAccountWebSocketAuthenticationBaseAddress = "https://beta-api.vendor.example";
        public const string kBetaLinnAccountWebSocketBaseAddress = "wss://beta-api.vendor.example";
        public const string kBetaLinnAccountRedirectUrl = "https://www-sys.vendor.example/signin-oidc";
        public const string kBetaAuthServer = "https://www-sys.vendor.example/auth/connect/authorize";
        public const string kBetaClientId = "YOUR_CLIENT_ID";
        public const string kBetaClientSecret = "YOUR_CLIENT_SECRET";
        public const string kBetaTokenEndpoint = "https://www-sys.vendor.example/auth/connect/token";
        public const string kBetaUserInfoEndpoint = "https://www-sys.vendor.example/auth/connect/userinfo";

        public const string kManageSystemsUri = "https://www.vendor.example/account/music-systems";
        /// <summary>
        /// {0} is filled with a system serial; formatting with "1234" gives
        /// ".../music-systems/serial/1234".
        /// </summary>
        public const string kManageSystemsSpecificSystemUriFormatString = "https://www.vendor.example/account/music-systems/serial/{0}";

        public const string kLinnAccountWebSocketAuthenticationBaseAddress = "https://api.vendor.example";
        public const string kLinnAccountWebSocketBaseAddress = "wss://api.vendor.example";
        public const string kLinnAccountRedirectUrl = "https://www.vendor.example/signin-oidc";
        public const string kAuthServer = "https://www.vendor.example/auth/connect/authorize";
        public const string kClientId = "YOUR_CLIENT_ID";
        public const string kClientSecret = "YOUR_CLIENT_SECRET";
        public const string kTokenEndpoint = "https://www.vendor.example/auth/connect/token";
        public const string kUserInfoEndpoint = "https://www.vendor.example/auth/connect/userinfo";
        public static string[] kBetaAdditionalScopes = {
            JwtScope.kAssociationManagement, // Allow bravarex to manage (create/list/delete) remote associations for connect system
            JwtScope.kListPlaylists,
            JwtScope.kReadPlaylists,
            JwtScope.kModifyPlaylists,
            JwtScope.kModifySessions
        };

        public static string[] kBetaDomainsForCookieDeletion = {
            "https://www-sys.vendor.example",
            kBetaLinnAccountRedirectUrl,
            kBetaAuthServer
        };


        public static string[] kAdditionalScopes = {
            JwtScope.kAssociationManagement, // Allow bravarex to manage (create/list/delete) remote associations for connect system
            JwtScope.kListPlaylists,
            JwtScope.kReadPlaylists,
            JwtScope.kModifyPlaylists,
            JwtScope.kModifySessions
        };

        public static string[] kDomainsForCookieDeletion = {
            "https://www.vendor.example",
            kLinnAccountRedirectUrl,
            kAuthServer,
        };

        private readonly AccountDeletionEndpoint accountDeletionEndpoint;
        #region private fields
        private readonly JalleNexAuthentication jalleNexAuthentication;
        private IAccountCookieManager cookieManager;
        private System.IDisposable statusWatcher;
        #endregion private fields
        public AccountManager(IWatchableThread thread,
                              IHttpClientFactory httpClientFactory,
                              ILog log,
                              ICrashReport crashReport,
                              bool useBetaEndpoints,
                              IAccountCookieManager cookieManager = null)
        {
            // This must be set before the endpoints below are built, because TokenEndpoint,
            // ClientId, LinnAccountRedirectUrl, UserInfoEndpoint and AdditionalScopes all read it.
            this.useBetaEndpoints = useBetaEndpoints;
            this.cookieManager = cookieManager;
            // We can have a null cookie manager for non ios platforms
            if (cookieManager == null)
            {
                // Try and get a copy of the cookie manager
                Mvx.IoCProvider.TryResolve(out this.cookieManager);
            }

            TokenEndpoint tokenEndpoint = new TokenEndpoint(new Uri(this.TokenEndpoint), httpClientFactory, this.ClientId, this.ClientSecret, this.LinnAccountRedirectUrl, log);
            UserInfoEndpoint userInfoEndpoint = new UserInfoEndpoint(new Uri(this.UserInfoEndpoint), httpClientFactory, log);

            // The validator checks tokens against the scope list for the selected environment,
            // beta or production.
            jalleNexAuthentication = new JalleNexAuthentication(thread, tokenEndpoint, userInfoEndpoint, new BearerTokenValidator(AdditionalScopes, log), log, crashReport);

            this.accountDeletionEndpoint = new AccountDeletionEndpoint(httpClientFactory, log);
        }

        #region object lifetime

        private bool useBetaEndpoints;

        private string TokenEndpoint => this.useBetaEndpoints ? AccountManager.kBetaTokenEndpoint : AccountManager.kTokenEndpoint;
        private string ClientId => this.useBetaEndpoints ? AccountManager.kBetaClientId : AccountManager.kClientId;
        private string ClientSecret => this.useBetaEndpoints ? kBetaClientSecret : kClientSecret;
        private string LinnAccountRedirectUrl => this.useBetaEndpoints ? AccountManager.kBetaLinnAccountRedirectUrl : AccountManager.kLinnAccountRedirectUrl;
        private string UserInfoEndpoint => this.useBetaEndpoints ? AccountManager.kBetaUserInfoEndpoint : AccountManager.kUserInfoEndpoint;
        private string[] AdditionalScopes => this.useBetaEndpoints ? AccountManager.kBetaAdditionalScopes : AccountManager.kAdditionalScopes;

        #endregion object lifetime

        /// <summary>
        /// Public property for accessing the underlying JalleNexAuthentication object
        /// </summary>
        public IJalleNexAuthentication JalleNexAuthentication
        {
            get
            {
                return jalleNexAuthentication;
            }
        }

        /// <summary>
        /// Creates a url for opening a web browser so the user can login with their account using the JalleNexAuthentication object
        /// </summary>
        /// <param name="csrfToken"> Cross-Site Request Forgery Token </param>
        /// <returns></returns>
        public static string CreateAuthUrl(string csrfToken)
        {
            // This always builds a production URL, and CreateBetaAuthUrl always builds a beta one.
            // Neither reads useBetaEndpoints, so the caller must pick the one matching the
            // instance. Each call passes a new Guid.
            return AuthenticationEndpointHelper.CreateAuthEndpointUrl(AccountManager.kAuthServer,
                                                                      csrfToken,
                                                                      AccountManager.kClientId,
                                                                      AccountManager.kLinnAccountRedirectUrl,
                                                                      true,
                                                                      Guid.NewGuid(),
                                                                      AccountManager.kAdditionalScopes);
        }

        /// <summary>
        /// Creates a url for opening a web browser so the user can login with their beta account using the JalleNexAuthentication object
        /// </summary>
        /// <param name="csrfToken"> Cross-Site Request Forgery Token</param>
        /// <returns></returns>
        public static string CreateBetaAuthUrl(string csrfToken)
        {
            return AuthenticationEndpointHelper.CreateAuthEndpointUrl(AccountManager.kBetaAuthServer,
                                                                      csrfToken,
                                                                      AccountManager.kBetaClientId,
                                                                      AccountManager.kBetaLinnAccountRedirectUrl,
                                                                      true,
                                                                      Guid.NewGuid(),
                                                                      AccountManager.kBetaAdditionalScopes);
        }

        /// <summary>
        /// Gets a refresh token for an access token from the account service<br/>
        /// </summary>
        /// <remarks>
        /// Alternative to use if the Browser Flow does not work
        /// </remarks>
        /// <param name="authCode">Resource Owner Authentication Code</param>
        /// <returns></returns>
        public async Task<RefreshTokenResponse> GetRefreshToken(string authCode)
        {
            // No cancellation token is passed, so this request runs until the token endpoint
            // answers or fails.
            return await jalleNexAuthentication.TokenEndpoint.GetRefreshToken(authCode,
                                                   System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Logs in using a provided access token.
        /// </summary>
        /// <param name="accessToken"></param>
        public void Login(string accessToken, string refreshToken)
        {
            jalleNexAuthentication.Login(accessToken, refreshToken);
        }

        /// <summary>
        /// Logs out of the AuthenticationEndpoint service. 
        /// </summary>
        public void Logout()
        {
            // Cookies are cleared before the authentication logout. With no cookie manager
            // available, only the logout runs.
            cookieManager?.ClearAccountCookies();
            jalleNexAuthentication.Logout();
        }

        public Task<bool> DeleteAccount(string accessToken)
        {
            string userGuid = String.Empty;
            // The account GUID is the last '/'-separated segment of UserId, so "users/abc" gives
            // "abc". It is read through Status.Execute to get the current Status.Value.
            jalleNexAuthentication.Status.Execute(() => userGuid = jalleNexAuthentication.Status.Value.UserId.Split('/').LastOrDefault());
            if (String.IsNullOrEmpty(userGuid))
            {
                // An empty GUID is reported as a faulted task rather than thrown, so callers see
                // it when they await the result.
                return Task.FromException<bool>(new Exception("Failed to get account ID"));
            }
            var ctx = System.Threading.CancellationToken.None;
            // The token is None, so the caller cannot cancel the deletion request or its
            // continuation.
            return this.accountDeletionEndpoint.DeleteAccount(accessToken, userGuid, ctx).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    // The base exception is rethrown so the caller sees the original error, not
                    // the AggregateException wrapper.
                    throw t.Exception.GetBaseException();
                }
                var success = t.Result;
                if (success)
                {
                    // Only a successful deletion signs the user out, clearing cookies and the
                    // session. A false result leaves the user logged in.
                    Logout();
                }
                return success;
            }, ctx);
        }

        /// <summary>
        /// Attempts to refresh the access token if required and possible.
        /// </summary>
        public void TryRenewToken()
        {
            jalleNexAuthentication.TryRenewToken();
        }
        #region Redux Store functions

        /// <summary>
        /// Subscribes this instance to the CyreTro.Os.JalleNex.Authentication.JalleNexAuthentication.Status watcher for updating the states store.<br/>
        /// Will write status changes to state of type: bravarex.Core.Account.Store.LinnAccountEmail, bravarex.Core.Account.Store.LinnAccountIsStaff, bravarex.Core.Account.Store.LinnAccountAccessToken
        /// </summary>
        /// <param name="constructedStore">A preconstructed store if you already have one, otherwise we will use the mvx one</param>
        public void Subscribe(Redux.IStore<AppState> constructedStore)
        {
            Redux.IStore<AppState> store;
            // A null store falls back to the one registered in the MvvmCross container, which must
            // exist or Resolve throws.
            if (constructedStore == null)
            {
                store = Mvx.IoCProvider.Resolve<Redux.IStore<AppState>>();
            }
            else
            {
                store = constructedStore;
            }
            // Email, staff flag and tokens are dispatched on every status change, including the
            // initial one. The watcher is kept so Dispose can stop further dispatches.
            this.statusWatcher = jalleNexAuthentication.Status.CreateWatcher((status, isInitial) =>
            {
                store.Dispatch(new LinnAccountEmail(status.Email));
                store.Dispatch(new LinnAccountIsStaff(status.IsStaffAccount));
                store.Dispatch(new LinnAccountAccessToken(status.BearerToken, status.RefreshToken));
                if (!isInitial)
                {
                    store.Dispatch(new LinnAccountIsStaff(status.IsStaffAccount));
                }
            });
        }
        #endregion Redux Store functions
        #region IDisposable

        /// <summary>
        /// Ensures memory assigned to object is properly released when object is no longer required.
        /// </summary>
        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the status watcher and the authentication object when disposing.
        /// </summary>
        /// <param name="disposing">Override value used to forcefully dispose of objects. </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The watcher is released before the authentication object, so no status callback
                // reaches the store during teardown. Nulling it keeps a second Dispose from
                // disposing it again.
                this.statusWatcher?.Dispose();
                this.statusWatcher = null;
                jalleNexAuthentication.Dispose();
            }
        }
        #endregion IDisposable
    }
}
