/*
 * Contract for driving OAuth login. Callers observe the login state and username, fetch a login
 * URL or start a limited-input flow, parse the redirect URI, set or force-refresh tokens, and log
 * out.
 */
using System;
using System.Threading.Tasks;
using StreamingService.OAuth;

namespace StreamingService
{
    public interface IOAuthStreamingServiceHandler
    {
        IObservable<EOAuthLoginState> State { get; }
        IObservable<string> CurrentUsername { get; }
        Task<String> GetLoginUrl();
        Task<LimitedInputFlowDetails> BeginLimitedInputFlow();
        RedirectUrlDetails TryParseRedirectUrl(Uri uri);
        Task Logout();
        Task SetLongLivedToken(string tokenId, string refreshToken);
        Task ForceRefreshToken();
    }
}
