/*
 * Public authentication contract: watchable status, login with or without a refresh token, logout,
 * void-returning renewal, and access to the token endpoint.
 */
namespace CyreTro.Os.JalleNex.Authentication
{
    using ohApp = CyreTro.Os.App;

    public interface IJalleNexAuthentication
    {
        ohApp.IWatchable<IAuthenticationStatus> Status { get; }

        void Login(string bearerToken);
        void Login(string bearerToken, string refreshToken);
        void Logout();
        void TryRenewToken();

        ITokenEndpoint TokenEndpoint { get; }
    }
}
