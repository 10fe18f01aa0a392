// Stand-in infrastructure for the web services the app calls: a small HTTP server on 127.0.0.1 (HttpListener on a
// free port) that a stand-in service derives from, and a handler that sends requests for the service's real hosts
// to it instead.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public abstract class StandInServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        /// <param name="hosts">The hosts the client code names for this service.</param>
        protected StandInServer(params string[] hosts)
        {
            Hosts = hosts;
            for (var attempt = 0; ; attempt++)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                BaseUri = new Uri($"http://127.0.0.1:{port}/");
                listener.Prefixes.Clear();
                listener.Prefixes.Add(BaseUri.ToString());
                try { listener.Start(); break; }
                catch (HttpListenerException) when (attempt < 5) { }
            }
            Task.Run(Serve);
        }

        public Uri BaseUri { get; private set; }

        public string[] Hosts { get; }

        // Whether a request is for this stand-in: by default, any request for one of its hosts.
        public virtual bool Serves(Uri uri) => Hosts.Contains(uri.Host, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The data file of a stand-in, copied next to the assembly.
        /// </summary>
        protected static string DataFile(string name)
        {
            return Path.Combine(AppContext.BaseDirectory, "ServersData", name);
        }

        protected abstract Task Handle(HttpListenerRequest request, HttpListenerResponse response);

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(async () =>
                {
                    try { await Handle(context.Request, context.Response); }
                    catch (Exception e) { Reply(context.Response, 500, new JObject { ["error"] = e.Message }); }
                    finally { context.Response.Close(); }
                });
            }
        }

        protected static JToken ReadJson(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                var text = reader.ReadToEnd();
                try { return string.IsNullOrWhiteSpace(text) ? null : JToken.Parse(text); }
                catch (JsonReaderException) { return null; }
            }
        }

        protected static void Reply(HttpListenerResponse response, int status, JToken body, string contentType = "application/json")
        {
            response.StatusCode = status;
            if (body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
                response.ContentType = contentType;
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    /// <summary>
    /// Sends requests addressed to a stand-in's hosts to that stand-in on 127.0.0.1 (scheme, host and port
    /// replaced; path and query kept). Other requests go out unchanged.
    /// </summary>
    public class LoopbackRedirectHandler : DelegatingHandler
    {
        private readonly StandInServer[] servers;

        public LoopbackRedirectHandler(params StandInServer[] servers) : base(new HttpClientHandler())
        {
            this.servers = servers;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var server = servers.FirstOrDefault(s => s.Serves(request.RequestUri));
            if (server != null)
            {
                request.RequestUri = new UriBuilder(request.RequestUri) { Scheme = server.BaseUri.Scheme, Host = server.BaseUri.Host, Port = server.BaseUri.Port }.Uri;
            }
            return base.SendAsync(request, cancellationToken);
        }
    }
}
