/*
 * Declares account session handling: signing in from an access and refresh token pair, signing
 * out, renewing tokens, deleting an account, and exchanging an authorization code for
 * refresh-token data.
 */
using CyreTro.Os.JalleNex.Authentication;
using System.Threading.Tasks;

namespace bravarex.Core.Account
{
    public interface IAccountManager
    {
        IJalleNexAuthentication JalleNexAuthentication { get; }

        void Login(string accessToken, string refreshToken);

        void Logout();
        /// <summary>
        /// The name suggests a renewal attempt; it returns nothing, so any failure is not reported
        /// to the caller here.
        /// </summary>
        void TryRenewToken();

        Task<bool> DeleteAccount(string accessToken);
        Task<RefreshTokenResponse> GetRefreshToken(string authCode);
    }
}
