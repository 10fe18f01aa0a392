/*
 * Keeps, per service id, one login handler and one token factory built for it, and hands both to
 * the shared token registry when a service is added. Both dictionaries are guarded by the same
 * lock, taken on loginHandlers, and always gain their entries for an id together. A service must
 * be added with AddService before CreateLogin or CreateCredentialsSubscription is called for its
 * id, because both look the id up and throw when it is absent. The extension method fills the
 * factory with the one service shown.
 */
using System;
using System.Collections.Generic;

using Os = CyreTro.Os.App;

using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using CyreTro.Os.App.HttpClients;

namespace StreamingService.OAuth
{
    public class OAuthFactory : IOAuthFactory
    {
        private readonly meldaTo.ILog log;
        private readonly IWatchableThread thread;
        private readonly IOAuthTokenRegistry tokenRegistry;
        private readonly bool isMultiUser;

        /// <summary>
        /// Holds the same key set as tokenFactories, and the lock on this dictionary guards both.
        /// </summary>
        private readonly IDictionary<string, IOAuthLoginHandler> loginHandlers;
        private readonly IDictionary<string, IOAuthTokenFactory> tokenFactories;

        public OAuthFactory(meldaTo.ILog log, IWatchableThread thread, IOAuthTokenRegistry tokenRegistry, bool isMultiUser)
        {
            this.log = log;
            this.thread = thread;
            this.tokenRegistry = tokenRegistry;
            this.isMultiUser = isMultiUser;

            this.loginHandlers = new Dictionary<string, IOAuthLoginHandler>();
            this.tokenFactories = new Dictionary<string, IOAuthTokenFactory>();
        }

        public void AddService(string serviceId, IOAuthLoginHandler handler)
        {
            lock (this.loginHandlers)
            {
                // Both dictionaries are checked so that a repeated id throws before anything is
                // added or registered.
                if (this.loginHandlers.ContainsKey(serviceId) || this.tokenFactories.ContainsKey(serviceId) )
                    throw new InvalidOperationException("Service has already been registered");

                this.loginHandlers.Add(serviceId, handler);
                // The token factory takes the same handler, so tokens built for this service use
                // the handler it was registered with.
                var factory = new OAuthTokenFactory(serviceId, this.log, this.thread, handler);
                this.tokenFactories.Add(serviceId, factory);
                this.tokenRegistry.RegisterService(serviceId, handler, factory);
            }
        }

        public bool IsServiceSupported(string serviceId)
        {
            lock (this.loginHandlers)
            {
                return this.loginHandlers.ContainsKey(serviceId);
            }
        }

        public ICredentialsSubscription CreateCredentialsSubscription(string serviceId, IProxyOAuth proxyOAuth)
        {
            // Throws from GetHandler when the service id was never added, before any subscription
            // object is built.
            return new OAuthCredentialsSubscription(serviceId, this.log, proxyOAuth, this.thread, 
                                                    GetHandler(serviceId), this.tokenRegistry, this.isMultiUser);
        }

        public IOAuthLogin CreateLogin(string serviceId)
        {
            // The callback passes each token produced by this login on to the shared registry.
            return new OAuthLogin(serviceId, GetFactory(serviceId), GetHandler(serviceId), 
                                  this.log, (token)=> this.tokenRegistry.Register(token));
        }

        private IOAuthLoginHandler GetHandler(string serviceId)
        {
            lock (this.loginHandlers)
            {
                IOAuthLoginHandler handler;
                if (!this.loginHandlers.TryGetValue(serviceId, out handler))
                    throw new Exception("Unable to get handler. Service doesn't exist.");
                return handler;
            }
        }

        private IOAuthTokenFactory GetFactory(string serviceId)
        {
            // Takes the loginHandlers lock, not tokenFactories, because that single lock guards
            // both dictionaries.
            lock (this.loginHandlers)
            {
                IOAuthTokenFactory factory;
                if (!this.tokenFactories.TryGetValue(serviceId, out factory))
                    throw new Exception("Unable to get token factory. Service doesn't exist.");
                return factory;
            }
        }
    }

    public static class OAuthFactoryExtensions
    {
        public static void PopulateWithServices(this IOAuthFactory credentialsSubscriptionFactory, IHttpClientFactory httpClientFactory, meldaTo.ILog log)
        {
            var tidal = StreamingServiceTidal.GetOAuthHandler(httpClientFactory, log);
            credentialsSubscriptionFactory.AddService("tidalhifi.com", tidal);
        }
    }
}
