/*
 * Checks that AssociatedDevicesSocketListener follows the socket manager's ReceivedMessages
 * stream. After sign-in the listener must show two devices. Disassociating the one named Kitchen
 * must then arrive as exactly one socket message and shrink the list to one. The counter
 * subscribes only after the initial two devices have loaded, so messages received before that
 * point are not counted.
 */
using System;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App.WebSockets;
using CyreTro.Os.JalleNex.DeviceAssociation;
using CyreTro.Os.JalleNex.Socket;
using Xunit;

namespace Tests.JalleNex
{
    public partial class JalleNexTests
    {
        /// <summary>
        /// Hands the socket manager a new ClientWebSocket on every Create call.
        /// </summary>
        private class WebSockets : IClientWebSocketFactory { public ClientWebSocket Create() => new ClientWebSocket(); }

        [Fact]
        public async Task SocketTellsListenerOfAssociationChanges()
        {
            using (var sockets = new SocketManager(authentication, new SocketSessionsEndpoint(log, clients), new WebSockets(), "https://api.vendor.example", "wss://api.vendor.example", log))
            {
                sockets.Start();
                using (var listener = new AssociatedDevicesSocketListener(thread, clients, authentication, new SocketMessageFactory(), sockets.ReceivedMessages, log))
                {
                    var tokens = await SignIn("listener@mail.example");
                    authentication.Login(tokens.AccessToken, tokens.RefreshToken);
                    await Until(() => listener.Devices.Value.Count() == 2);
                    var received = 0;
                    using (sockets.ReceivedMessages.Subscribe(m => received++))
                    {
                        // Waiting until the server holds one open socket ensures the
                        // disassociation happens while a connection exists to carry its
                        // notification.
                        await Until(() => server.OpenSockets == 1);
                        await listener.Devices.Value.Single(d => d.Name == "Kitchen").Disassociate();
                        await Until(() => listener.Devices.Value.Count() == 1);
                        Assert.Equal(1, received);
                    }
                }
            }
        }
    }
}
