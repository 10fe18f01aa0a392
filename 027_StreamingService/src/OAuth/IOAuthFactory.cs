/*
 * Creates credential subscriptions and login objects by service id. AddService pairs a service id
 * with a login handler, and IsServiceSupported answers per service id.
 */
using System;

using CyreTro.Os.App;
using CyreTro.MediaEndpoint.Support;

namespace StreamingService.OAuth
{
    public interface IOAuthFactory
    {
        ICredentialsSubscription CreateCredentialsSubscription(string serviceId, IProxyOAuth proxyOAuth);
        IOAuthLogin CreateLogin(string serviceId);
        void AddService(String serviceId, IOAuthLoginHandler loginHandler);
        Boolean IsServiceSupported(String serviceId);
    }
}
