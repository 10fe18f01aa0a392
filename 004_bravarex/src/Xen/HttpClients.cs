// The platform HTTP clients: a client factory whose named configurators set up handler and client.
// They implement CyreTro.Os.App.HttpClients (017) interfaces, so they live in the head, not in 026.
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.WebSockets;
using CyreTro.Os.App.HttpClients;
using CyreTro.Os.App.WebSockets;

namespace CyreTro.Xen.HttpClients
{
    /// <summary>
    /// A named pair of set-up steps: one is applied to the message handler before the client
    /// exists, the other to the client after it is built.
    /// </summary>
    internal interface IHttpClientConfigurator
    {
        string Name { get; }
        void ConfigureHandler(HttpMessageHandler aHandler);
        void ConfigureClient(HttpClient aClient);
    }

    /// <summary>
    /// Clients are built from configurators registered by name beforehand. Each client gets a fresh
    /// handler from the handler factory, with the named configurators applied in the order given.
    /// </summary>
    internal class HttpClientFactory : IHttpClientFactory
    {
        private readonly IMessageHandlerFactory iMessageHandlerFactory;
        private readonly Dictionary<string, IHttpClientConfigurator> iConfigurators = new();

        public HttpClientFactory(IMessageHandlerFactory aMessageHandlerFactory)
        {
            iMessageHandlerFactory = aMessageHandlerFactory;
        }

        public void RegisterConfigurator(IHttpClientConfigurator aConfigurator)
        {
            // Registering a second configurator with the same name replaces the first.
            iConfigurators[aConfigurator.Name] = aConfigurator;
        }

        /// <summary>
        /// With no configurators, the client wraps a fresh default handler and is left unmodified.
        /// </summary>
        public HttpClient CreateClient() => CreateClient(new string[0]);

        public HttpClient CreateClient(IEnumerable<string> aConfigurators)
        {
            var configurators = new List<IHttpClientConfigurator>();
            foreach (var name in aConfigurators)
            {
                // An unregistered name throws KeyNotFoundException here, before any handler is
                // made.
                configurators.Add(iConfigurators[name]);
            }
            var handler = iMessageHandlerFactory.CreateMessageHandler();
            // Handler settings are applied before the client is built on the handler, because an
            // HttpClientHandler rejects property changes once it has started sending.
            configurators.ForEach(c => c.ConfigureHandler(handler));
            var client = new HttpClient(handler);
            configurators.ForEach(c => c.ConfigureClient(client));
            return client;
        }
    }

    // The platform's message handler: Android's client handler, accepting gzip and deflate responses.
    internal class PlatformMessageHandlerFactory : DefaultMessageHandlerFactory
    {
        /// <summary>
        /// Every call makes a new handler, so clients built by the factory never share one.
        /// </summary>
        public override HttpMessageHandler CreateMessageHandler() => new Xamarin.Android.Net.AndroidClientHandler { AutomaticDecompression = System.Net.DecompressionMethods.Deflate | System.Net.DecompressionMethods.GZip };
    }

    internal class PlatformNoRedirectConfigurator : IHttpClientConfigurator
    {
        public string Name => Configurators.NoRedirect;
        /// <summary>
        /// The handler must be an HttpClientHandler or derive from one, otherwise the cast throws
        /// InvalidCastException. AndroidClientHandler derives from it.
        /// </summary>
        public void ConfigureHandler(HttpMessageHandler aHandler) => ((HttpClientHandler)aHandler).AllowAutoRedirect = false;
        public void ConfigureClient(HttpClient aClient) { }
    }

    internal class PlatformNoCacheConfigurator : IHttpClientConfigurator
    {
        public string Name => Configurators.NoCache;
        public void ConfigureHandler(HttpMessageHandler aHandler) { }
        /// <summary>
        /// Adds "Cache-Control: no-cache, no-store" as a default header on every request the client
        /// sends.
        /// </summary>
        public void ConfigureClient(HttpClient aClient) => aClient.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue { NoCache = true, NoStore = true };
    }

    internal class ClientWebSocketFactory : IClientWebSocketFactory
    {
        /// <summary>
        /// Each call returns a new, unconnected socket; the factory keeps no reference to it.
        /// </summary>
        public ClientWebSocket Create() => new ClientWebSocket();
    }
}
