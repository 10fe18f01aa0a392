/*
 * Starts the native networking library as a control point and publishes the current adapter, its
 * IP address and the list of usable subnets through watchables. Each connectivity change refreshes
 * the library's adapter list and schedules a subnet list rebuild on the watchable thread. Each
 * Subnet built carries SetAdapter, which makes an adapter current, updates the address watchables
 * and rebuilds the list so the selected flag follows. The current adapter is held by a reference
 * tagged with kCookie.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using bravarex.Core.Support.Extensions;
using Microsoft.Maui.Networking;
using CyreTro.Net.Core;
using CyreTro.Os.App;
using CyreTro.Os.Support;
using meldaTo;
using CyreTro.Xen;

namespace bravarex.Core.Support
{
    internal class SupportMediaNetwork : ISupportMediaNetwork, IDisposable
    {
        /// <summary>
        /// Reported as the IP address at start-up and whenever the adapter is set to null.
        /// </summary>
        public const uint kNotConnectedIP = 0xffffffff;
        /// <summary>
        /// Tag passed to AddRef and RemoveRef, so the reference taken in SetAdapter is released
        /// under the same tag when the adapter changes or on Dispose.
        /// </summary>
        private const string kCookie = "SupportMediaNetwork";
        private readonly Library library;
        /// <summary>
        /// Adapters whose lower-cased name contains either string are left out of the subnet list
        /// and only noted in the log.
        /// </summary>
        private static readonly string[] kFilteredInterfaces = new string[] { "pdp_ip", "rmnet" };
        /// <summary>
        /// Subnets equal to this value are moved to the end of the list rather than dropped.
        /// </summary>
        private const uint kPrivateSubnet = 0x0000fea9;

        private readonly Watchable<uint> watchableIPAddress;
        private readonly Watchable<IAdapter> watchableAdapter;
        private readonly Watchable<IEnumerable<ISubnet>> watchableSubnets;

        private readonly IWatchableThread thread;
        private readonly ILog log;
        private readonly IDisposable networkChangedSubscription;
        private List<Subnet> subnetNet = new List<Subnet>();
        /// <summary>
        /// Adapter chosen through SetAdapter, and null until one is chosen; its subnet decides
        /// which rebuilt Subnet is marked selected.
        /// </summary>
        private NetworkAdapter networkAdapter;

        public SupportMediaNetwork(
            IWatchableThread thread,
            ILog log,
            Version version,
            ISystemInfo systemInfo,
            IObservable<System.Reactive.EventPattern<ConnectivityChangedEventArgs>> networkChanged)
        {
            watchableIPAddress = new Watchable<uint>(thread, "IPAddress", kNotConnectedIP);
            watchableAdapter = new Watchable<IAdapter>(thread, "adapter", new HandlerAdapter());
            watchableSubnets = new Watchable<IEnumerable<ISubnet>>(thread, "subnet", new List<ISubnet>());

            this.thread = thread;
            this.log = log;

            InitParams initParams = new InitParams();
            initParams.IncludeLoopbackNetworkAdapter = false;
            initParams.HostUdpIsLowQuality = true;
            initParams.NumSubscriberThreads = 10;
            initParams.NumActionInvokerThreads = 9;
            initParams.NumEventSessionThreads = 9;
            initParams.MsearchTimeSecs = 1;
            initParams.TcpConnectTimeoutMs = 5000;
            initParams.SubscriptionDurationSecs = 60;
            initParams.HttpUserAgent = $"Peldevio/{version} ({systemInfo})";

            // One listener takes both the library's log output and its fatal error reports and
            // forwards them to log.Write.
            MessageListener ohNetLogger = new MessageListener(log.Write);
            initParams.LogOutput = ohNetLogger;
            initParams.FatalErrorHandler = ohNetLogger;

            Library.SetDebugLevel((Library.DebugLevel)984);
            Library.SetDebugSeverity((Library.DebugSeverity)4);

            // The library is created and its control point started before the first subnet list is
            // built, since SubnetListChanged calls into the library.
            library = Library.Create(initParams);
            library.StartCp(0);

            SubnetListChanged();
            // DistinctUntilChanged drops a notification equal to the previous one, so a repeated
            // event does not trigger another refresh.
            networkChangedSubscription = networkChanged
                .DistinctUntilChanged()
                .Subscribe(_ => SubnetListChanged());
        }

        public void SetHttpPort(uint value)
        {
            throw new NotImplementedException();
        }

        public void SetHttpUserAgent(string aValue)
        {
            throw new NotImplementedException();
        }

        public IWatchable<IAdapter> Adapter
        {
            get { return watchableAdapter; }
        }

        public IWatchable<uint> IPAddress
        {
            get { return watchableIPAddress; }
        }

        public IWatchable<IEnumerable<ISubnet>> Subnets
        {
            get { return watchableSubnets; }
        }

        public ISupportHttpServer HttpServer
        {
            get { return null; }
        }

        public ISupportUpnpServer UpnpServer
        {
            get { return null; }
        }

        public IWatchable<uint> HttpPort
        {
            get { return null; }
        }

        public void Suspend()
        {
            library.NotifySuspended();
        }

        public void Resume()
        {
            library.NotifyResumed();
        }

        private void SubnetListChanged()
        {
            library.RefreshNetworkAdapterList();
            // The rebuild runs on the watchable thread, the same thread SetAdapter schedules onto,
            // so list rebuilds and adapter changes run one after another there.
            thread.Schedule(BuildSubnetList);
        }

        private void BuildSubnetList()
        {
            foreach (var subnetNetOld in subnetNet)
            {
                subnetNetOld.Dispose();
            }
            subnetNet = new List<Subnet>();

            var subnets = new List<Subnet>();
            var privateSubnets = new List<Subnet>();

            StringBuilder sb = new StringBuilder(1024);
            sb.AppendLine("> Subnet List Update:");

            using (SubnetList subnetList = new SubnetList())
            {
                uint size = subnetList.Size();
                for (uint i = 0; i < size; ++i)
                {
                    NetworkAdapter subnet = subnetList.SubnetAt(i);

                    var subnetName = subnet.Name();
                    var subnetIpAddress = subnet.Subnet().AsIPAddressString();
                    var subnetNameLowered = subnetName.ToLowerInvariant();

                    if (kFilteredInterfaces.Any(x => subnetNameLowered.Contains(x)))
                    {
                        sb.AppendLine($"~ Subnet: {subnetName} {subnetIpAddress} :: Filtered Out");
                        continue;
                    }

                    sb.AppendLine($"~ Subnet: {subnetName} {subnetIpAddress}");
                    // Matching is by subnet value, not by object, so the adapter chosen earlier is
                    // recognised in the fresh list; with no adapter chosen the comparison is
                    // against null and nothing is selected.
                    bool selected = subnet.Subnet() == networkAdapter?.Subnet();
                    var subnetNet1 = CreateSubnet(subnet, selected);
                    if (subnet.Subnet() == kPrivateSubnet)
                    {
                        privateSubnets.Add(subnetNet1);
                    }
                    else
                    {
                        subnets.Add(subnetNet1);
                    }
                }
            }

            log.Write(sb.ToString());

            // Subnets whose name contains en0 come first, then the other kept subnets, then those
            // matching kPrivateSubnet. For example, adapters en1, en0 and a private one come out
            // as en0, en1, private, keeping enumeration order within each group.
            var subnetListNew = subnets.Where(s => s.Name.ToLowerInvariant().Contains("en0"))
                .Concat(subnets.Where(s => !s.Name.ToLowerInvariant().Contains("en0")))
                .Concat(privateSubnets)
                .ToList();

            subnetNet = subnetListNew;

            watchableSubnets.Update(subnetListNew);
        }

        private Subnet CreateSubnet(NetworkAdapter aAdapter, bool aSelected)
        {
            // Each Subnet receives SetAdapter, the only path in this class that changes the
            // current adapter.
            return new Subnet(SetAdapter, aAdapter, CreateSubnetName(aAdapter.Name(), aAdapter.Subnet()), aSelected, true);
        }

        private string CreateSubnetName(string aName, uint aSubnet)
        {
            var subnetStr = aSubnet.AsIPAddressString();
            if (string.IsNullOrWhiteSpace(aName))
            {
                // A blank name yields just the address string. Otherwise the result is the name
                // followed by the address in brackets, as in en0 (address).
                return subnetStr;
            }
            return $"{aName} ({subnetStr})";
        }

        private void SetAdapter(NetworkAdapter aAdapter)
        {
            thread.Schedule(() =>
            {
                var subnet = aAdapter?.Subnet() ?? kNotConnectedIP;
                log.Write($"Set adapter to {subnet.AsIPAddressString()}({aAdapter?.Name()}) - {aAdapter?.FullName()}\n");

                // The old reference is released before the new one is taken and stored, so at most
                // one adapter is held under kCookie.
                networkAdapter?.RemoveRef(kCookie);
                aAdapter?.AddRef(kCookie);
                networkAdapter = aAdapter;

                if (aAdapter != null)
                {
                    library.SetCurrentSubnet(aAdapter);

                    var address = aAdapter.Address();
                    var addressStr = address.AsIPAddressString();
                    watchableIPAddress.Update(address);
                    log.Write("My IP Address is: {0}", addressStr);
                    watchableAdapter.Update(new HandlerAdapter(address));
                }
                else
                {
                    watchableIPAddress.Update(kNotConnectedIP);
                    log.Write("My IP Address is: {0}", "Not Connected");
                    watchableAdapter.Update(new HandlerAdapter());
                }

                // Rebuilt so the selected flag moves to the newly chosen adapter.
                BuildSubnetList();
            });
        }

        public void Dispose()
        {
            // The change subscription is disposed first so that no further rebuild is scheduled
            // while the adapter reference, subnets and watchables are released; the library is
            // disposed last.
            networkChangedSubscription?.Dispose();
            networkAdapter?.RemoveRef(kCookie);
            foreach (var subnet in subnetNet)
            {
                subnet.Dispose();
            }
            watchableSubnets.Dispose();
            watchableAdapter.Dispose();
            library.Dispose();
        }
    }
}
