using System;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// A service's OAuth sign-in: browser or limited-input (device code) login, token refresh and user lookup.
    /// </summary>
    public interface IOAuthLoginHandler
    {
        Task<string> GetLoginUrl();
        bool TryParseRedirectUrl(Uri uri, out string loginCode);
        Task<OAuthToken> GetInitialToken(string loginCode, CancellationToken cancellationToken);
        Task<ILimitedInputFlowResponse> BeginLimitedInputFlow(CancellationToken cancellationToken);
        Task<(OAuth.EPollingInstruction, OAuthToken)> PollForToken(string deviceCode, CancellationToken cancellationToken);
        Task<OAuthToken> FetchAccessToken(string refreshToken, CancellationToken cancellationToken);
        Task<string> GetUsernameForToken(string accessToken, CancellationToken cancellationToken);
    }
}
