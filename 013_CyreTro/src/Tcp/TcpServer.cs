using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace CyreTro.Tcp
{
    public class TcpServer : ITcpServer, IDisposable
    {
        private const int kMaxAcceptBacklog = 100;
        private const int kMaxAcceptEventArgs = 20;
        private const int kMaxReceiveBufferBytes = 16384; // 16K
        private const int kMaxSendBufferBytes = 262144; // 256K
        
        private readonly IPAddress iAddress;
        private readonly int iPort;
        private readonly int iMaxConnections;
        private readonly ITcpSessionHandler iTcpSessionHandler;
        private CancellationTokenSource iCancellationTokenSource;
        private Semaphore iAcceptSemaphore;
        private Semaphore iTcpSessionSemaphore;
        private readonly Stack<SocketAsyncEventArgs> iAcceptEventArgs;
        private readonly Stack<TcpSession> iFreeSessions;
        private readonly List<TcpSession> iSessions;
        private readonly byte[] iBuffer;
        private Socket iListenSocket;
        private bool iSuspended;
        private readonly object iSuspendResumeLock;

        public TcpServer(
            string aAddress,
            uint aPort,
            uint aMaxConnections,
            ITcpSessionHandler aTcpSessionHandler)
        {
            iAddress = IPAddress.Parse(aAddress);
            iPort = (int)aPort;
            iMaxConnections = (int)aMaxConnections;
            iTcpSessionHandler = aTcpSessionHandler;

            // One shared buffer holds a receive region followed by a send region for each
            // connection. For example, 10 connections need 10 × (16384 + 262144) = 2785280 bytes.
            iBuffer = new byte[
                (iMaxConnections * kMaxReceiveBufferBytes) +
                (iMaxConnections * kMaxSendBufferBytes)];
            iFreeSessions = new Stack<TcpSession>(iMaxConnections);
            iAcceptEventArgs = new Stack<SocketAsyncEventArgs>(kMaxAcceptEventArgs);
            iSessions = new List<TcpSession>();
            iSuspendResumeLock = new object();
            StartSocket();
        }

        public IEnumerable<ITcpSessionDiagnostics> GetDiagnostics()
        {
            lock (iSessions)
            {
                List<ITcpSessionDiagnostics> diagnostics = new List<ITcpSessionDiagnostics>();

                foreach (var session in iSessions)
                {
                    diagnostics.Add(session.GetDiagnostics());
                }

                return diagnostics.ToArray();
            }
        }

        /// <summary>
        /// Waiting on the semaphore for every slot blocks until all accept args and all sessions
        /// are back, so suspending waits for every connection to finish.
        /// </summary>
        private void DisposeSocket()
        {
            iListenSocket.Close();
            iListenSocket.Dispose();
            // Cancelling the token tells running handlers to stop, so their sessions can come back
            // to the free stack.
            iCancellationTokenSource.Cancel();

            // Cleanup the accept event args.
            for (int i = 0; i < kMaxAcceptEventArgs; i++)
            {
                iAcceptSemaphore.WaitOne();

                lock (iAcceptEventArgs)
                {
                    SocketAsyncEventArgs accept_event_args = iAcceptEventArgs.Pop();
                    accept_event_args.Completed -= AcceptCompleted;
                    accept_event_args.Dispose();
                }
            }

            // Since lingering on sockets is disabled (default), we need to close() the socket in order to
            // free resources so that the server can start again on the same port (or some other semapore object
            // blocks, e.g the iAcceptSemaphore object blocks the code here). If we don't close() all active sockets,
            // it may happen that some are waiting in will_block_on_read doing this, and will block server from
            // terminating. At this point we're suspending the server and don't need this thread, but all tasks take
            // this into account already - they will wrap up if needed.


            lock (iSessions)
            {
                foreach (var session in iSessions)
                {
                    session.Close();
                }

                // Stop each session by taking them all off the free stack.
                for (int i = 0; i < iMaxConnections; i++)
                {
                    iTcpSessionSemaphore.WaitOne();
                    TcpSession session;
                
                    lock (iFreeSessions)
                    {
                        session = iFreeSessions.Pop();
                    }

                    session.Dispose();
                    // Sessions are rebuilt by StartSocket on resume. Removing them here keeps
                    // iSessions from growing with every suspend and resume cycle.
                    iSessions.Remove(session);
                }
            }

            iAcceptSemaphore.Dispose();
            iTcpSessionSemaphore.Dispose();
        }

        private void StartSocket()
        {
            iCancellationTokenSource = new CancellationTokenSource();

            // We're going to be using a pre-defined set of accept event args and semaphores each time we start up.
            iAcceptSemaphore = new Semaphore(kMaxAcceptEventArgs, kMaxAcceptEventArgs);

            // Offset to store new buffers for each new TCP connection.
            int offset = 0;

            // Setup the accept event args.
            for (int i = 0; i < kMaxAcceptEventArgs; i++)
            {
                SocketAsyncEventArgs new_accept_event_args = new SocketAsyncEventArgs();
                new_accept_event_args.Completed += AcceptCompleted;
                iAcceptEventArgs.Push(new_accept_event_args);
            }

            // Setup the receive and send event args.
            // Small static buffer for receive event args.  A copy is made on each
            // use.
            offset = 0;
            // The semaphore count equals the number of free sessions, so Pop never finds the stack
            // empty.
            iTcpSessionSemaphore = new Semaphore(iMaxConnections, iMaxConnections);

            // Create the max number of TCP sessions.
            for (uint i = 0; i < iMaxConnections; ++i)
            {
                // Each session gets its receive region first and its send region right after it,
                // inside the shared buffer.
                TcpSession new_tcp_session = new TcpSession(
                    iTcpSessionHandler, iCancellationTokenSource.Token,
                    iBuffer, offset, kMaxReceiveBufferBytes,
                    offset + kMaxReceiveBufferBytes, kMaxSendBufferBytes);

                iFreeSessions.Push(new_tcp_session);
                iSessions.Add(new_tcp_session);

                // Setup for the next allocation from the big buffer.
                offset += kMaxReceiveBufferBytes +
                    kMaxSendBufferBytes;
            }

            // Create a new server socket.
            IPEndPoint ipEndPoint = new IPEndPoint(iAddress, iPort);
            iListenSocket = new Socket(ipEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

            // The following allows us to receive data a bit more quickly because
            // Nagle's algorithm on the server side is disabled.
            // http://stackoverflow.com/questions/839803/tcp-ip-latency-with-net-3-5
            iListenSocket.NoDelay = true;

            // This complies with the use case where we go to close the socket after
            // sending a FIN.  Expected behaviour is to free all resources without
            // long delays.  Alternative is to call DisconnectAsync() if running on
            // Windows.
            iListenSocket.LingerState = new LingerOption(false, 0);

            // And starts listening on the server socket.
            iListenSocket.Bind(ipEndPoint);
            // The backlog is how many pending connections the operating system queues before they
            // are accepted.
            iListenSocket.Listen(kMaxAcceptBacklog);

            // Now we can accept incoming connections.
            BeginAccept();
        }

        /// <summary>
        /// This method is the callback method associated with Socket.AcceptAsync
        /// operations and is invoked when an accept operation is complete.
        /// </summary>
        private void AcceptCompleted(object aSender, SocketAsyncEventArgs aArgs)
        {
            // We have a new connection.
            ProcessAccept(aArgs);
        }

        /// <summary>
        /// Begins an operation to accept a connection request from the client.
        /// </summary>
        private void BeginAccept()
        {
            // Make sure we have a free accept event arg.  If not will block here.
            iAcceptSemaphore.WaitOne();

            // Get a free accept event args.
            SocketAsyncEventArgs accept_event_args;

            lock (iAcceptEventArgs)
            {
                accept_event_args = iAcceptEventArgs.Pop();
            }

            try
            {
                // Setup an async accept request.
                if (!iListenSocket.AcceptAsync(accept_event_args))
                {
                    // If AcceptAsync returns false the operation is completed synchronously and no
                    // event was fired, so need to invoke the callback directly.
                    ProcessAccept(accept_event_args);
                }
            }

            // Can't crash if AcceptAsync() on unexpected exception.
            catch
            {
                // Free up the accept event args for another attempt.
                lock (iAcceptEventArgs)
                {
                    iAcceptEventArgs.Push(accept_event_args);
                }

                iAcceptSemaphore.Release();
            }
        }

        /// <summary>
        /// Process the accept for the socket listener.
        /// </summary>
        /// <param name="aArgs">SocketAsyncEventArg associated with the completed accept operation.</param>
        private void ProcessAccept(SocketAsyncEventArgs aArgs)
        {
            // Check if we had a successful accept.
            if (aArgs.SocketError == SocketError.Success)
            {
                // Immediately repost a new accept operation.
                BeginAccept();

                // We have a new connection and a free tcp session.
                // Set accept socket.
                Socket socket = aArgs.AcceptSocket;
                aArgs.AcceptSocket = null;

                // Get a tcp session.
                iTcpSessionSemaphore.WaitOne();
                TcpSession session;

                lock (iFreeSessions)
                {
                    session = iFreeSessions.Pop();
                }

                // Run the tcp session.
                session.Run(socket, SessionComplete);
            }

            // A reset or aborted connection still needs a new accept. A lasting error such as out
            // of handles is not reposted: each repost would fail at once and hold another accept
            // args, until BeginAccept blocks for good.
            else if (aArgs.SocketError == SocketError.ConnectionReset || aArgs.SocketError == SocketError.ConnectionAborted)
            {
                // Immediately repost a new accept operation.
                BeginAccept();
                aArgs.AcceptSocket = null;
            }

            // All done!  Free up the accept args for another connection.
            lock (iAcceptEventArgs)
            {
                iAcceptEventArgs.Push(aArgs);
            }
            iAcceptSemaphore.Release();
        }

        /// <summary>
        /// Add the given session back to the free stack.
        /// </summary>
        private void SessionComplete(TcpSession aSession)
        {
            lock (iFreeSessions)
            {
                iFreeSessions.Push(aSession);
            }
            iTcpSessionSemaphore.Release();
        }

        #region ITcpServer Members

        public uint Port
        {
            get
            {
                return (uint)(iListenSocket.LocalEndPoint as IPEndPoint).Port;
            }
        }

        public string Address
        {
            get
            {
                return (iListenSocket.LocalEndPoint as IPEndPoint).Address.ToString();
            }
        }

        /// <summary>
        /// Suspending an already suspended server throws. The listening port is released until
        /// Resume.
        /// </summary>
        public void Suspend()
        {
            lock (iSuspendResumeLock)
            {
                if (iSuspended)
                {
                    throw new InvalidOperationException("Attempt to suspend when already suspended");
                }

                DisposeSocket();
                iSuspended = true;
            }
        }

        public void Resume()
        {
            lock (iSuspendResumeLock)
            {
                if (!iSuspended)
                {
                    throw new InvalidOperationException("Attempt to resume when not suspended");
                }

                StartSocket();
                iSuspended = false;
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// A suspended server has already released its sockets, so nothing further is disposed.
        /// </summary>
        public void Dispose()
        {
            lock (iSuspendResumeLock)
            {
                if (!iSuspended)
                {
                    DisposeSocket();
                }
            }
        }

        #endregion
    }
}
