/*
 * Username/password counterpart of OAuthBackedEndpointFactory, reporting the created endpoint or
 * an exception through callbacks instead of a return value.
 */
using System;
using System.Threading;
using CyreTro.Os.App;

namespace StreamingService
{
    public delegate void UsernamePasswordBackedEndpointFactory(IPasswordCredentials credentials,
    ICredentialsServiceSubscription subscription,
    CancellationToken cancellationToken,
    Action<IProxyMediaEndpoint> successCallback,
    Action<Exception> failureCallback
   );
}
