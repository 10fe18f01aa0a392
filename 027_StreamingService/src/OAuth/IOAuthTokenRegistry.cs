/*
 * Registry of OAuth tokens per service. Services register with a login handler and a token
 * factory. Tokens are added, observed, and removed singly or per service, and AvailableTokens
 * streams the token details for a service.
 */
using System;
using System.Collections.Generic;
using CyreTro.MediaEndpoint.Support;

namespace StreamingService.OAuth
{
    public interface IOAuthTokenRegistry
    {
        void RegisterService(string serviceId, IOAuthLoginHandler handler, IOAuthTokenFactory factory);
        IObservable<IOAuthToken> Observe(OAuthTokenDetails token);
        void Register(IOAuthToken token);
        void Remove(string serviceId, string tokenId);
        void RemoveAll(string serviceId);
        IObservable<IEnumerable<OAuthTokenDetails>> AvailableTokens(string serviceId);
        Boolean IsServiceLoggedIn(String serviceId);
    }
}
