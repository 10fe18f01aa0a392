/*
 * Callback-style endpoint factory: from OAuth credentials, a subscription and a cancellation
 * token, it reports the created endpoint or an exception through the two callbacks.
 */
using System;
using System.Threading;
using StreamingService.OAuth;
using CyreTro.Os.App;

namespace StreamingService
{
    public delegate void OAuthBackedEndpointFactory(IOAuthCredentials credentials,
     IOAuthCredentialsSubscription subscription,
     CancellationToken cancellationToken,
     Action<IProxyMediaEndpoint> successCallback,
     Action<Exception> failureCallback);
}
