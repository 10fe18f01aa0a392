/*
 * Read-only snapshot of login state: user identity, bearer and refresh tokens, and a staff flag,
 * comparable by equality.
 */
namespace CyreTro.Os.JalleNex.Authentication
{
    using System;

    using ohApp = CyreTro.Os.App;

    public interface IAuthenticationStatus : IEquatable<IAuthenticationStatus>
    {
        bool IsLoggedIn { get; }
        string UserId { get; }
        string Email { get; }
        string BearerToken { get; }
        string RefreshToken { get; }
        bool IsStaffAccount { get; }
    }
}
