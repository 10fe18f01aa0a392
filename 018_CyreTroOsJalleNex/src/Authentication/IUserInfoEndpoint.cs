/*
 * Contract for fetching user info with a bearer token, cancellable, returning a UserInfoResponse.
 */
namespace CyreTro.Os.JalleNex.Authentication
{
    using System.Threading;
    using System.Threading.Tasks;
    using System.Net.Http;

    public interface IUserInfoEndpoint
    {
        Task<UserInfoResponse> GetUserInfo(string bearerToken, CancellationToken cancellationToken);
    }
}
