/*
 * Wraps a connected Socket with one receive and one send SocketAsyncEventArgs and turns their
 * completions into callbacks: received bytes are copied and passed on, a finished send is
 * reported, and closing is reported once. Receiving starts in the constructor and rearms itself
 * after each delivered buffer, while the owner calls SendAsync for each send.
 * iOutstandingAsyncRequests counts operations still in flight; after close, each one that finishes
 * releases the semaphore instead, and Dispose waits for one release per counted operation. Locking
 * iSocket guards all state and is released around every callback. TcpSessionDiagnostics pairs
 * session counters with a send queue snapshot.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace CyreTro.Tcp
{
    internal class TcpSocket : IDisposable
    {
        private readonly Socket iSocket;
        private readonly SocketAsyncEventArgs iSendEventArgs;
        private readonly SocketAsyncEventArgs iReceiveEventArgs;
        private readonly System.Action iSendCallback;
        private readonly System.Action<Byte[]> iReceiveCallback;
        private readonly System.Action iClosedCallback;
        /// <summary>
        /// Released once by each counted operation that ends after close; its maximum count is 2.
        /// </summary>
        private readonly System.Threading.Semaphore iSemaphore;
        /// <summary>
        /// Starts at 1 for the receive loop begun in the constructor; a receive that delivers data
        /// and rearms keeps that count.
        /// </summary>
        private int iOutstandingAsyncRequests;
        private bool iClosed;

        public TcpSocket(Socket aSocket,
                         SocketAsyncEventArgs aSendEventArgs, SocketAsyncEventArgs aReceiveEventArgs,
                         System.Action aSendCallback, System.Action<Byte[]> aReceiveCallback, System.Action aClosedCallback)
        {
            iSocket = aSocket;
            iSendEventArgs = aSendEventArgs;
            iReceiveEventArgs = aReceiveEventArgs;
            iSendCallback = aSendCallback;
            iReceiveCallback = aReceiveCallback;
            iClosedCallback = aClosedCallback;
            iSendEventArgs.Completed += SendComplete;
            iReceiveEventArgs.Completed += ReceiveComplete;
            iSemaphore = new Semaphore(0, 2);
            iOutstandingAsyncRequests = 1;
            iClosed = false;
            ReceiveAsync();
        }

        private void ReceiveAsync()
        {
            try
            {
                // A false result means the receive finished synchronously and no Completed event
                // will be raised, so the completion is handled here; repeated synchronous
                // completions nest through ReceiveComplete.
                if (!iSocket.ReceiveAsync(iReceiveEventArgs))
                {
                    ReceiveComplete(iSocket, iReceiveEventArgs);
                }
            }
            catch
            {
                // Starting the receive failed. If the socket is already closed, Dispose is waiting
                // for a release for this slot; otherwise give up the slot and close.
                lock (iSocket)
                {
                    if (iClosed)
                    {
                        iSemaphore.Release();
                    }
                    else
                    {
                        iOutstandingAsyncRequests--;
                        DoCloseLocked();
                    }
                }
            }
        }

        private void ReceiveComplete(object aSender, EventArgs aEventArgs)
        {
            lock (iSocket)
            {
                if (iClosed)
                {
                    iSemaphore.Release();
                    return;
                }
                int bytesReceived = iReceiveEventArgs.BytesTransferred;
                if (bytesReceived <= 0 || iReceiveEventArgs.SocketError != SocketError.Success)
                {
                    // Receive has been aborted; connection has been closed down.
                    iOutstandingAsyncRequests--;
                    DoCloseLocked();
                    return;
                }
                // Copied out so that the event args buffer can be reused by the next receive.
                byte[] buffer = new byte[bytesReceived];
                Array.Copy(iReceiveEventArgs.Buffer, iReceiveEventArgs.Offset, buffer, 0, iReceiveEventArgs.BytesTransferred);
                // Release our lock while performing a callback since callbacks must be able to do things like call Close().
                Monitor.Exit(iSocket);
                // Stays false if the receive callback throws.
                bool success = false;
                try
                {
                    iReceiveCallback(buffer);
                    ReceiveAsync();
                    success = true;
                }
                catch
                {
                }

                Monitor.Enter(iSocket);
                if (!success)
                {
                    // If the socket was closed during the callback, this receive is settled by a
                    // release; otherwise its count is dropped and the socket is closed.
                    if (iClosed)
                    {
                        iSemaphore.Release();
                    }
                    else
                    {
                        iOutstandingAsyncRequests--;
                        DoCloseLocked();
                    }
                }
            }
        }

        /// <summary>
        /// Counts the send before starting it so that a concurrent Dispose waits for it. Throws
        /// SocketException if the socket is already closed; if starting the send fails, it closes
        /// the socket and rethrows.
        /// </summary>
        public void SendAsync()
        {
            Socket socket = iSocket;
            bool lockAcquired = false;
            try
            {
                Monitor.Enter(socket, ref lockAcquired);
                if (iClosed)
                {
                    throw new SocketException();
                }
                iOutstandingAsyncRequests++;
            }
            finally
            {
                if (lockAcquired)
                {
                    Monitor.Exit(socket);
                }
            }
            try
            {
                if (!iSocket.SendAsync(iSendEventArgs))
                {
                    // A synchronous completion raises no Completed event, so the handler is run
                    // here.
                    SendComplete(iSocket, iSendEventArgs);
                }
            }
            catch
            {
                socket = iSocket;
                lockAcquired = false;
                try
                {
                    Monitor.Enter(socket, ref lockAcquired);
                    if (iClosed)
                    {
                        iSemaphore.Release();
                    }
                    else
                    {
                        iOutstandingAsyncRequests--;
                        DoCloseLocked();
                    }
                }
                finally
                {
                    if (lockAcquired)
                    {
                        Monitor.Exit(socket);
                    }
                }
                throw;
            }
        }

        private void SendComplete(object aSender, EventArgs aEventArgs)
        {
            lock (iSocket)
            {
                // Already closed: report this finished send to Dispose by releasing the semaphore.
                if (iClosed)
                {
                    iSemaphore.Release();
                    return;
                }
                // Decremented before the callback, so a new SendAsync made from inside it is
                // counted again.
                iOutstandingAsyncRequests--;
                bool success = false;

                // Release our lock while performing a callback since callbacks must be able to do things like call Close().
                Monitor.Exit(iSocket);
                try
                {
                    iSendCallback();
                    success = true;
                }
                catch
                {
                }

                Monitor.Enter(iSocket);
                if (!success)
                {
                    // A send callback that throws closes the connection, unless it is already
                    // closed.
                    if (!iClosed)
                    {
                        DoCloseLocked();
                    }
                }
            }
        }

        /// <summary>
        /// Closes at most once; repeated calls do nothing.
        /// </summary>
        public void Close()
        {
            lock (iSocket)
            {
                if (!iClosed)
                {
                    DoCloseLocked();
                }
            }
        }

        /// <summary>
        /// Must be called with the iSocket lock held. iClosed is set before the lock is released
        /// for the closed callback, so Close calls made from that callback do nothing.
        /// </summary>
        private void DoCloseLocked()
        {
            iClosed = true;
            // Shutdown will throw for certain invalid states e.g. already shutdown, unconnected etc. Regardless
            // of issues, we need to ensure the socket is closed and resources released, so wrap it and swallow
            // up any concerns about this call.
            try
            {
                iSocket.Shutdown(SocketShutdown.Both);
            }
            catch
            {
            }
            iSocket.Close();
            // Release our lock while performing a callback since callbacks could take out a bunch of locks.
            // Holding this lock while doing this would increase the chances of lock ordering issues.
            Monitor.Exit(iSocket);
            iClosedCallback();
            Monitor.Enter(iSocket);
        }

        public void Dispose()
        {
            lock(iSocket)
            {
                if (!iClosed)
                {
                    DoCloseLocked();
                }
                // Snapshot of the operations still running; each will release the semaphore once
                // now that iClosed is true. Example: a pending receive and a pending send give 2
                // waits.
                int count = iOutstandingAsyncRequests;
                if (count > 0)
                {
                    // The lock must be released so that completion handlers can enter it and
                    // release the semaphore.
                    Monitor.Exit(iSocket);
                    while (count-- > 0)
                    {
                        try
                        {
                            iSemaphore.WaitOne();
                        }
                        catch
                        {
                        }
                    }
                    Monitor.Enter(iSocket);
                }
                iSocket.Dispose();
            }
            // Handlers are detached only after every counted operation has reported.
            iSendEventArgs.Completed -= SendComplete;
            iReceiveEventArgs.Completed -= ReceiveComplete;
            iSemaphore.Dispose();
        }
    }

    /// <summary>
    /// Adds open, close and received-byte counts to a send queue snapshot, whose counters it
    /// exposes by delegating to it.
    /// </summary>
    public class TcpSessionDiagnostics : ITcpSessionDiagnostics, ISendQueueDiagnostics
    {
        private readonly int iOpenCount;
        private readonly int iCloseCount;
        private readonly int iReceiveBytes;
        private readonly ISendQueueDiagnostics iSendQueue;

        public TcpSessionDiagnostics(int aOpenCount, int aCloseCount, int aReceiveBytes, ISendQueueDiagnostics aSendQueue)
        {
            iOpenCount = aOpenCount;
            iCloseCount = aCloseCount;
            iReceiveBytes = aReceiveBytes;
            iSendQueue = aSendQueue;
        }

        public int OpenCount
        {
            get { return iOpenCount; }
        }

        public int CloseCount
        {
            get { return iCloseCount; }
        }

        public int ReceiveBytes
        {
            get { return iReceiveBytes; }
        }

        public int FlushCount
        {
            get { return iSendQueue.FlushCount; }
        }

        public int FlushedCount
        {
            get { return iSendQueue.FlushedCount; }
        }

        public int FullCount
        {
            get { return iSendQueue.FullCount; }
        }

        public int ClearCount
        {
            get { return iSendQueue.ClearCount; }
        }

        public int QueuedBytes
        {
            get { return iSendQueue.QueuedBytes; }
        }

        public int ClearedBytes
        {
            get { return iSendQueue.ClearedBytes; }
        }

        public int SentBytes
        {
            get { return iSendQueue.SentBytes; }
        }

        public int CurrentBytes
        {
            get { return iSendQueue.CurrentBytes; }
        }
    }
}
