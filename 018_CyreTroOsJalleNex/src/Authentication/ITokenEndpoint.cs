/*
 * Contract for obtaining tokens, either by exchanging an authorization code or by renewing with a
 * refresh token, each cancellable and yielding a RefreshTokenResponse.
 */
namespace CyreTro.Os.JalleNex.Authentication
{
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;

    public interface ITokenEndpoint
    {
        Task<RefreshTokenResponse> GetRefreshToken(string authCode, CancellationToken cancellationToken);

        Task<RefreshTokenResponse> RenewRefreshToken(string refreshToken, CancellationToken cancellationToken);
    }
}
