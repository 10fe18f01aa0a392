using System.Collections.Generic;

using CyreTro.Os.App;
using CyreTro.Os.Support;

namespace CyreTro.Os
{
    /// <summary>
    /// The media network as the OS layer shows it: adapter, subnets and HTTP port.
    /// </summary>
    public interface IMediaNetwork
    {
        IWatchable<IAdapter> Adapter { get; }
        IWatchable<IEnumerable<ISubnet>> Subnets { get; }
        IWatchable<uint> HttpPort { get; }
        void SetHttpPort(uint aValue);
        void SetHttpUserAgent(string aValue);
    }
}
