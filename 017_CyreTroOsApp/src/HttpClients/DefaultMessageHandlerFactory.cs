/*
 * Builds the HTTP message handler for outgoing requests. Each call creates a new
 * HttpClientHandler, turns on gzip and deflate decompression when the platform supports it, and
 * then passes the handler to an optional caller-supplied configurator before returning it.
 */
using System;
using System.Net;
using System.Net.Http;

namespace CyreTro.Os.App.HttpClients
{
    public class DefaultMessageHandlerFactory : IMessageHandlerFactory
    {
        protected Action<HttpMessageHandler> MessageHandlerConfigurator { get; }

        public DefaultMessageHandlerFactory(Action<HttpMessageHandler> configurator = null)
        {
            MessageHandlerConfigurator = configurator;
        }


        public virtual HttpMessageHandler CreateMessageHandler()
        {
            var handler = new HttpClientHandler();
            if (handler.SupportsAutomaticDecompression)
            {
                handler.AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip;
            }
            // The configurator runs after the decompression setting, so it can override it. When
            // none was given, the handler is returned as built.
            MessageHandlerConfigurator?.Invoke(handler);
            return handler;
        }
    }
}
