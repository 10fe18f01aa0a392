/*
 * Runs the account's web socket on top of a SocketSessionManager: Start creates the session
 * manager and subscribes Connect to the socket addresses it publishes. Each address replaces the
 * current socket, cancelling and disposing the old one, and starts a Receive loop that assembles
 * frames into whole messages and publishes them on ReceivedMessages. A null address only closes
 * the current socket. When a loop that has not been cancelled fails, it tells the session manager,
 * which opens a new session and so publishes a new address.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using meldaTo;
using CyreTro.Os.App.WebSockets;
using CyreTro.Os.JalleNex.Authentication;

namespace CyreTro.Os.JalleNex.Socket
{
    // The account's web socket: once started, connects to each socket address the session manager
    // publishes, passes on every message received, and reports a dropped socket so that a new session
    // is opened. Suspend and Resume close it and bring it back.
    public class SocketManager : ISocketManager, IDisposable
    {
        /// <summary>
        /// Guards socket and cancelSocket, which Connect swaps and Send and Dispose read.
        /// </summary>
        private readonly object lockObj = new object();
        private readonly IJalleNexAuthentication authentication;
        private readonly ISocketSessionsEndpoint sessionsEndpoint;
        private readonly IClientWebSocketFactory webSocketFactory;
        private readonly string authenticationBaseAddress;
        private readonly Uri socketBaseAddress;
        private readonly ILog log;
        /// <summary>
        /// Messages from each socket in turn go to this one subject, so subscribers stay attached
        /// across reconnections.
        /// </summary>
        private readonly Subject<WebSocketMessage> receivedMessages = new Subject<WebSocketMessage>();
        private SocketSessionManager sessionManager;
        private IDisposable sessionSubscription;
        private ClientWebSocket socket;
        private CancellationTokenSource cancelSocket;

        public SocketManager(IJalleNexAuthentication authentication, ISocketSessionsEndpoint sessionsEndpoint, IClientWebSocketFactory webSocketFactory,
            string authenticationBaseAddress, string socketBaseAddress, ILog log)
        {
            this.authentication = authentication;
            this.sessionsEndpoint = sessionsEndpoint;
            this.webSocketFactory = webSocketFactory;
            this.authenticationBaseAddress = authenticationBaseAddress;
            this.socketBaseAddress = new Uri(socketBaseAddress);
            this.log = log;
        }

        public IObservable<WebSocketMessage> ReceivedMessages => this.receivedMessages;

        /// <summary>
        /// Suspend and Resume use the session manager created here, so they need Start to have run
        /// first.
        /// </summary>
        public void Start()
        {
            this.sessionManager = new SocketSessionManager(this.authentication, this.sessionsEndpoint, this.authenticationBaseAddress, this.log);
            this.sessionSubscription = this.sessionManager.SessionEndpoint.Subscribe(this.Connect);
        }

        public void Suspend() => this.sessionManager.SetSuspended(true);

        public void Resume() => this.sessionManager.SetSuspended(false);

        public void Send(WebSocketMessage message)
        {
            ClientWebSocket current;
            lock (this.lockObj)
            {
                current = this.socket;
            }
            var type = message.MessageType == EWebSocketMessageType.Binary ? WebSocketMessageType.Binary : WebSocketMessageType.Text;
            // Blocks the calling thread until the whole message has been sent as one frame of the
            // matching type.
            current.SendAsync(new ArraySegment<byte>(message.Message), type, true, CancellationToken.None).Wait();
        }

        private void Connect(string address)
        {
            CancellationToken cancellationToken;
            // The new socket is created outside the lock; for a null address, socket is left null
            // after the swap.
            ClientWebSocket next = address == null ? null : this.webSocketFactory.Create();
            lock (this.lockObj)
            {
                // Cancelling first makes the old Receive loop end in the silent catch, so a
                // replaced socket reports no failure and asks for no new session.
                this.cancelSocket?.Cancel();
                this.socket?.Dispose();
                this.cancelSocket = new CancellationTokenSource();
                cancellationToken = this.cancelSocket.Token;
                this.socket = next;
            }
            if (next != null)
            {
                // Uses the Uri(Uri, string) constructor, so a relative address is resolved against
                // socketBaseAddress and an absolute one is used as it is.
                _ = this.Receive(next, new Uri(this.socketBaseAddress, address), cancellationToken);
            }
        }

        private async Task Receive(ClientWebSocket current, Uri address, CancellationToken cancellationToken)
        {
            try
            {
                this.log.With("SocketManager", "Receive").Write($"connecting: {address}");
                await current.ConnectAsync(address, cancellationToken);
                // Frames are read 4096 bytes at a time and appended until EndOfMessage, e.g. a
                // 10000-byte message takes reads of 4096, 4096 and 1808 bytes.
                var buffer = new byte[4096];
                while (true)
                {
                    using (var message = new MemoryStream())
                    {
                        WebSocketReceiveResult result;
                        do
                        {
                            result = await current.ReceiveAsync(new ArraySegment<byte>(buffer), cancellationToken);
                            message.Write(buffer, 0, result.Count);
                        }
                        while (!result.EndOfMessage);
                        // A close frame is treated as a failure and reaches the catch below.
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            throw new WebSocketException("closed by the server");
                        }
                        this.receivedMessages.OnNext(new WebSocketMessage
                        {
                            MessageType = result.MessageType == WebSocketMessageType.Binary ? EWebSocketMessageType.Binary : EWebSocketMessageType.Text,
                            Message = message.ToArray()
                        });
                    }
                }
            }
            catch (Exception e) when (!cancellationToken.IsCancellationRequested)
            {
                // Only a failure that comes before cancellation asks for a new session; errors
                // after a replacement or Dispose has cancelled the loop fall to the empty catch.
                this.log.With("SocketManager", "Receive").Write("socket failed: " + e.Message);
                this.sessionManager.NotifyFailed();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The subscription goes first so no new address reconnects during teardown; completing the
        /// subject ends subscribers' streams.
        /// </summary>
        public void Dispose()
        {
            this.sessionSubscription?.Dispose();
            this.sessionManager?.Dispose();
            lock (this.lockObj)
            {
                this.cancelSocket?.Cancel();
                this.socket?.Dispose();
                this.socket = null;
            }
            this.receivedMessages.OnCompleted();
        }
    }
}
