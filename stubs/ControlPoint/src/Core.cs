// Stand-in of the UPnP stack's library (CyreTro.Net.Core): one loopback adapter, nothing started on the network.
using System;

namespace CyreTro.Net.Core
{
    public class MessageListener
    {
        public MessageListener(Action<string> aListener)
        {
            Listener = aListener;
        }

        public Action<string> Listener { get; }
    }

    public class InitParams
    {
        public bool IncludeLoopbackNetworkAdapter { get; set; }
        public bool HostUdpIsLowQuality { get; set; }
        public uint NumSubscriberThreads { get; set; }
        public uint NumActionInvokerThreads { get; set; }
        public uint NumEventSessionThreads { get; set; }
        public uint MsearchTimeSecs { get; set; }
        public uint TcpConnectTimeoutMs { get; set; }
        public uint SubscriptionDurationSecs { get; set; }
        public string HttpUserAgent { get; set; }
        public MessageListener LogOutput { get; set; }
        public MessageListener FatalErrorHandler { get; set; }
    }

    /// <summary>An adapter of the simulated network: 127.0.0.1 on subnet 127.0.0.0, values in network byte order.</summary>
    public class NetworkAdapter
    {
        public string Name() => "sim0";
        public string FullName() => "sim0 (simulated network)";
        public uint Address() => 0x0100007f;
        public uint Subnet() => 0x0000007f;
        public void AddRef(string aCookie) { }
        public void RemoveRef(string aCookie) { }
    }

    public class SubnetList : IDisposable
    {
        private static readonly NetworkAdapter[] kAdapters = { new NetworkAdapter() };

        public uint Size() => (uint)kAdapters.Length;
        public NetworkAdapter SubnetAt(uint aIndex) => kAdapters[aIndex];
        public void Dispose() { }
    }

    public class Library : IDisposable
    {
        public enum DebugLevel : ulong { None = 0 }
        public enum DebugSeverity { None = 0 }

        private readonly InitParams iParams;

        private Library(InitParams aParams)
        {
            iParams = aParams;
        }

        public static void SetDebugLevel(DebugLevel aLevel) { }
        public static void SetDebugSeverity(DebugSeverity aSeverity) { }
        public static Library Create(InitParams aParams) => new Library(aParams);

        public void StartCp(uint aSubnet) => iParams.LogOutput?.Listener("Control point started on the simulated network\n");
        public void SetCurrentSubnet(NetworkAdapter aAdapter) { }
        public void RefreshNetworkAdapterList() { }
        public void NotifySuspended() { }
        public void NotifyResumed() { }
        public void Dispose() { }
    }
}
