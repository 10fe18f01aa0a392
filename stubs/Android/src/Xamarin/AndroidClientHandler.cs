// Stand-in of Xamarin.Android.Net.AndroidClientHandler, the platform's HTTP handler: requests go out over the device's
// network as this handler is set up. Setting: Network, set by the host, makes the handler each request passes first
// (e.g. one that sends the hosts the app names to stand-in servers on this machine); unset, requests go straight out.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Android.Net
{
    public class AndroidClientHandler : HttpClientHandler
    {
        public static Func<DelegatingHandler> Network { get; set; }

        private HttpMessageInvoker iNetwork;

        // As the platform's client does, a request whose connection fails before the answer (a kept-alive one that the server
        // has just closed) is sent once more, on a new connection, where its body can be sent again.
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            try { return await Send(request, cancellationToken); }
            catch (HttpRequestException e) when (e.InnerException is IOException && request.Content is null or ByteArrayContent)
            {
                return await Send(request, cancellationToken);
            }
        }

        private Task<HttpResponseMessage> Send(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (Network == null) return base.SendAsync(request, cancellationToken);
            LazyInitializer.EnsureInitialized(ref iNetwork, () =>
            {
                var first = Network();
                first.InnerHandler = new Out(this);
                return new HttpMessageInvoker(first, false);
            });
            return iNetwork.SendAsync(request, cancellationToken);
        }

        // The end of the network's chain: this handler, with its own settings, sends the request.
        private sealed class Out : HttpMessageHandler
        {
            private readonly AndroidClientHandler iHandler;

            public Out(AndroidClientHandler aHandler) { iHandler = aHandler; }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
                => iHandler.SendOut(request, cancellationToken);
        }

        private Task<HttpResponseMessage> SendOut(HttpRequestMessage aRequest, CancellationToken aToken) => base.SendAsync(aRequest, aToken);
    }
}
