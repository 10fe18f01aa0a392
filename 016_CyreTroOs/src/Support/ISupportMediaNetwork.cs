using System.Collections.Generic;

using CyreTro.Os.App;

namespace CyreTro.Os.Support
{
    /// <summary>
    /// The host's network: current adapter, subnets and the servers it runs.
    /// </summary>
    public interface ISupportMediaNetwork
    {
        IWatchable<IAdapter> Adapter { get; }
        IWatchable<IEnumerable<ISubnet>> Subnets { get; }
        IWatchable<uint> HttpPort { get; }
        void SetHttpPort(uint aValue);
        void SetHttpUserAgent(string aValue);
        ISupportHttpServer HttpServer { get; }
        ISupportUpnpServer UpnpServer { get; }
    }
}
