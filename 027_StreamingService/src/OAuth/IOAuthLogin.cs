/*
 * Disposable OAuth login: obtain a login URL or start a limited-input flow, then parse the
 * redirect URI into RedirectUrlDetails.
 */
using System;
using System.Threading.Tasks;

namespace StreamingService.OAuth
{
    public interface IOAuthLogin : IDisposable
    {
        Task<string> GetLoginUrl();
        Task<LimitedInputFlowDetails> BeginLimitedInputFlow();
        RedirectUrlDetails TryParseRedirectUrl(Uri uri);
    }
}
