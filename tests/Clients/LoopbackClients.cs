using System.Collections.Generic;
using System.Net.Http;
using CyreTro.Os.App.HttpClients;
using Servers;

namespace Tests.Clients
{
    /// <summary>Test IHttpClientFactory: clients whose requests for the stand-ins' hosts go to the stand-ins.</summary>
    public class LoopbackClients : IHttpClientFactory
    {
        private readonly StandInServer[] servers;

        public LoopbackClients(params StandInServer[] servers) { this.servers = servers; }

        public HttpClient CreateClient() => new HttpClient(new LoopbackRedirectHandler(servers));

        public HttpClient CreateClient(IEnumerable<string> aConfigurators) => CreateClient();
    }
}
