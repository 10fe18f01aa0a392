/*
 * Tests account association of local products by joining the devices on the simulated home network
 * with the devices the account lists. WithAssociations points the global cloud handler at this
 * test's account server for the length of a test and puts the old handler back afterwards.
 * WithDevices builds the network, topology, injector, socket listener and watcher, signs in, and
 * waits for the watcher to settle before running the test body. State reads a product's
 * association state and gives NotReady when the product is not listed.
 */
using System;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using CyreTro.Net.ControlPoint;
using CyreTro.Os.App;
using CyreTro.Os.App.WebSockets;
using CyreTro.Os.JalleNex.DeviceAssociation;
using CyreTro.Os.JalleNex.Socket;
using CyreTro.Os.Support;
using Xunit;

namespace Tests.JalleNex
{
    /// <summary>The products of the simulated house joined with the account's devices, as CloudAssociationListWatcher builds them.</summary>
    public partial class JalleNexTests
    {
        // The devices go to this test's cloud.
        private async Task WithAssociations(Func<AssociatedDevicesSocketListener, AssociatedDevicesWatcher, Task> aTest)
        {
            var cloud = global::Devices.Cloud.Handler;
            // The handler is static and shared, so it is restored in finally even when the test
            // fails.
            global::Devices.Cloud.Handler = () => new Servers.LoopbackRedirectHandler(server);
            try { await WithDevices(aTest); }
            finally { global::Devices.Cloud.Handler = cloud; }
        }

        private async Task WithDevices(Func<AssociatedDevicesSocketListener, AssociatedDevicesWatcher, Task> aTest)
        {
            // The using blocks dispose in reverse order, so the watcher goes before the listener
            // and topology it reads from.
            using (var network = new TopologyNetwork(thread, 100, log))
            using (var topology = new Topology1(network, log))
            using (var injector = new InjectorAll(log, false))
            using (var listener = new AssociatedDevicesSocketListener(thread, clients, authentication, new SocketMessageFactory(), new Subject<WebSocketMessage>(), log))
            using (var watcher = new AssociatedDevicesWatcher(thread, topology.Products, listener.Devices, authentication.Status, log))
            {
                // Products this service finds are added to and removed from the simulated network
                // through the two delegates.
                var products = new InjectorAllWatcherService("av.cyretro.org", "Product", 1, log, network.Add, network.Remove);
                injector.AddWatcher(products);
                var tokens = await SignIn("listener@mail.example");
                authentication.Login(tokens.AccessToken, tokens.RefreshToken);
                // Three devices plus one product associated to the current user mean both the
                // account list and the local products have been joined.
                await Until(() => watcher.Devices.Value.Count() == 3 && State(watcher, "MDSM-0002") == ECloudAssociationState.AssociatedToCurrentUser);
                await aTest(listener, watcher);
                injector.RemoveWatcher(products);
            }
        }

        /// <summary>
        /// Single throws unless exactly one device has the id.
        /// </summary>
        private static IAssociatedLocalDevice Device(AssociatedDevicesWatcher aWatcher, string aId) => aWatcher.Devices.Value.Single(d => d.ProductId == aId);
        private static ECloudAssociationState State(AssociatedDevicesWatcher aWatcher, string aId) => aWatcher.Devices.Value.SingleOrDefault(d => d.ProductId == aId)?.AssociationState.Value ?? ECloudAssociationState.NotReady;

        [Fact]
        public Task ProductIsAssociatedWithTheAccount() => WithAssociations(async (listener, watcher) =>
        {
            // 1000-0002 is listed by the account but is not on the local network.
            Assert.Equal(ECloudAssociationState.DeviceNotPresent, State(watcher, "1000-0002"));
            Assert.Equal(("Kitchen", true), (Device(watcher, "MDSM-0002").Room.Value, Device(watcher, "MDSM-0002").IsConnected.Value));

            await Until(() => State(watcher, "KDSM-0001") == ECloudAssociationState.NotAssociated);
            // The device joins the account's devices through the cloud.
            await Device(watcher, "KDSM-0001").Associate();
            await Until(() => server.HasDevice("KDSM-0001"));
            // CheckNow asks the listener to fetch the account's devices now, so the new
            // association reaches the watcher.
            listener.CheckNow();

            await Until(() => State(watcher, "KDSM-0001") == ECloudAssociationState.AssociatedToCurrentUser);
        });

        [Fact]
        public Task ProductUnlinkedFromTheAccountNoLongerCountsAsTheUsers() => WithAssociations(async (listener, watcher) =>
        {
            await Device(watcher, "MDSM-0002").Disassociate();
            listener.CheckNow();

            // The server drops the device as soon as Disassociate completes, and the watcher
            // learns of it later.
            Assert.False(server.HasDevice("MDSM-0002"));
            // The device is told by the cloud.
            await Until(() => State(watcher, "MDSM-0002") == ECloudAssociationState.NotAssociated);
        });

        [Fact]
        public Task DeviceOffTheNetworkCannotAnswerAChallenge() => WithAssociations(async (listener, watcher) =>
        {
            // The device off the network cannot answer, so the call fails.
            await Assert.ThrowsAsync<InvalidOperationException>(() => Device(watcher, "1000-0002").GetChallengeResponse("c"));
            Assert.NotEmpty(await Device(watcher, "MDSM-0002").GetChallengeResponse("c"));
        });
    }
}
