using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Makaretu.Dns;
using meldaTo;
using SydeLia;
using Xunit;
using Zeroconf;

namespace Tests.Support
{
    // mDNS on the loopback interface only: a device advertised here is found by SydeLia's discovery.
    public class SydeLiaClientTests : IDisposable
    {
        readonly MulticastService iMdns;
        readonly ServiceDiscovery iDevices;
        readonly LogMemoryAppender iLogText = new LogMemoryAppender();
        readonly SydeLiaClient iClient;

        public SydeLiaClientTests()
        {
            // Set before the client is built, so its Zeroconf resolution is confined to loopback
            // in the same way as iMdns.
            ZeroconfResolver.LoopbackOnly = true;
            // The interface filter lets the multicast service use loopback interfaces only.
            iMdns = new MulticastService(_ => NetworkInterface.GetAllNetworkInterfaces().Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback));
            iDevices = new ServiceDiscovery(iMdns);
            iMdns.Start();
            iClient = new SydeLiaClient(new Log(iLogText));
        }

        static ServiceProfile Device(string aName, string aUpnp)
        {
            var profile = new ServiceProfile(aName, "_cyretro._tcp", 55000, new[] { IPAddress.Loopback });
            // A null aUpnp omits the property, which the skipped-device test relies on.
            if (aUpnp != null) profile.AddProperty("upnp", aUpnp);
            return profile;
        }

        [Fact]
        public async Task BrowseHandsOnTheDeviceDescriptionOfEachFoundDevice()
        {
            // The client's stream does not replay, so the device answers only once it is watched.
            var found = iClient.BrowseForCyreTroServicesOnTheDomain().FirstAsync().Timeout(TimeSpan.FromSeconds(5)).ToTask();
            iDevices.Announce(Device("room1", "http://127.0.0.1:55000/room1.xml"));
            Assert.Equal("http://127.0.0.1:55000/room1.xml", await found);
        }

        [Fact]
        public async Task ListenHandsOnAnnouncedDevices()
        {
            var heard = iClient.ListenForCyreTroServicesOnDomain().FirstAsync().Timeout(TimeSpan.FromSeconds(5)).ToTask();
            iDevices.Announce(Device("room2", "http://127.0.0.1:55000/room2.xml"));
            Assert.Equal("http://127.0.0.1:55000/room2.xml", await heard);
        }

        [Fact]
        public async Task DeviceWithoutDescriptionIsLoggedAndSkipped()
        {
            // With no upnp property the browse stream emits nothing, so Timeout raises
            // TimeoutException after 3 s and the failure shows up only in the log.
            iDevices.Advertise(Device("room3", null));
            var found = iClient.BrowseForCyreTroServicesOnTheDomain().Timeout(TimeSpan.FromSeconds(3)).FirstOrDefaultAsync().ToTask();
            await Assert.ThrowsAsync<TimeoutException>(() => found);
            Assert.Contains("Failed to retrieve device XML from the service", iLogText.LogText);
        }

        public void Dispose()
        {
            // The client is disposed first, then the discovery and the multicast service under it.
            iClient.Dispose();
            iDevices.Dispose();
            iMdns.Dispose();
        }
    }
}
