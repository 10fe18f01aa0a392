/*
 * Saves and loads OAuthTokenDetails collections keyed by service id, one whole collection per
 * call.
 */
using System.Collections.Generic;
using CyreTro.MediaEndpoint.Support;

namespace StreamingService.OAuth
{
    public interface IOAuthTokenSecureStorage
    {
        void SetTokens(string serviceId, IEnumerable<OAuthTokenDetails> tokens);
        IEnumerable<OAuthTokenDetails> GetTokens(string serviceId);
    }
}
