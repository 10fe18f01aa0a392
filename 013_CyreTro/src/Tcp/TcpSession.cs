using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Tcp
{
    /// <summary>
    /// One pooled connection. A session is reused: Run attaches a socket, and FlushComplete
    /// detaches it and hands the session back through the callback.
    /// </summary>
    internal class TcpSession : ITcpStream, IDisposable
    {
        private const byte kNewline = (byte)'\n';
        private const byte kCarriageReturn = (byte)'\r';
        /// <summary>
        /// Upper bound in bytes handed to SendQueue for data waiting to be sent on this connection.
        /// </summary>
        private const int kMaxSendQueueBytes = 8388608; // 8MB
        
        private readonly ITcpSessionHandler iTcpSessionHandler;
        private readonly CancellationToken iCancellationToken;
        private readonly int iReceiveOffset;
        private readonly int iReceiveCount;
        private readonly int iSendOffset;
        private readonly int iSendCount;
        private readonly SocketAsyncEventArgs iReceiveEventArgs;
        private readonly SocketAsyncEventArgs iSendEventArgs;
        private readonly LinkedList<byte[]> iReceiveQueue;
        private readonly SendQueue iSendQueue;
        private object iSocketLock;
        private TcpSocket iSocket;
        private Action<TcpSession> iCallback;
        private Receiver iReceiver;
        private bool iClosed;
        private object iDiagnosticsLock;
        private int iDiagnosticsOpenCount;
        private int iDiagnosticsCloseCount;
        private int iDiagnosticsReceiveBytes;

        public TcpSession(ITcpSessionHandler aTcpSessionHandler, CancellationToken aCancellationToken, byte[] aBuffer, int aReceiveOffset, int aReceiveCount, int aSendOffset, int aSendCount)
        {
            iTcpSessionHandler = aTcpSessionHandler;
            iCancellationToken = aCancellationToken;
            iReceiveOffset = aReceiveOffset;
            iReceiveCount = aReceiveCount;
            iSendOffset = aSendOffset;
            iSendCount = aSendCount;

            // Initialize the receive event args and assign a piece of the big buffer to it.
            iReceiveEventArgs = new SocketAsyncEventArgs();
            iReceiveEventArgs.SetBuffer(aBuffer, iReceiveOffset, iReceiveCount);

            // Initialize the send event args and assign a piece of the big buffer to it.
            iSendEventArgs = new SocketAsyncEventArgs();
            // The send args start with an empty window; BeginSend sets the real window at
            // iSendOffset for each message, so the send region is never larger than iSendCount.
            iSendEventArgs.SetBuffer(aBuffer, 0, 0);

            iReceiveQueue = new LinkedList<byte[]>();
            iSendQueue = new SendQueue(kMaxSendQueueBytes, BeginSend);
            iSocketLock = new object();
            // A session starts closed; Run opens it, and FlushComplete or ProcessClose close it
            // again.
            iClosed = true;
            iDiagnosticsLock = new object();
            iDiagnosticsOpenCount = 0;
            iDiagnosticsCloseCount = 0;
            iDiagnosticsReceiveBytes = 0;
        }

        public ITcpSessionDiagnostics GetDiagnostics()
        {
            lock (iDiagnosticsLock)
            {
                return new TcpSessionDiagnostics(iDiagnosticsOpenCount, iDiagnosticsCloseCount, iDiagnosticsReceiveBytes, iSendQueue.GetDiagnostics());
            }
        }

        /// <summary>
        /// Order matters: the session is marked open before the socket is attached, so a receive or
        /// close arriving immediately sees a consistent state.
        /// </summary>
        public void Run(Socket aSocket, Action<TcpSession> aCallback)
        {
            lock (iReceiveQueue)
            {
                iClosed = false;
            }

            lock (iSocketLock)
            {
                iCallback = aCallback;
                iSocket = new TcpSocket(aSocket, iSendEventArgs, iReceiveEventArgs, this.ProcessSend, this.ProcessReceive, this.ProcessClose);
            }

            // We have a new socket.
            lock (iDiagnosticsLock)
            {
                ++iDiagnosticsOpenCount;
            }

            try
            {
                // HandlerComplete runs exactly once per connection, either from the handler or
                // from the catch below; that is what returns the session to the pool.
                iTcpSessionHandler.Process(this, HandlerComplete);
            }

            // Can't crash if implementation throws (spec allows).
            catch
            {
                HandlerComplete();
            }
        }

        private void HandlerComplete()
        {
            // Just flush the send queue.
            iSendQueue.Flush(FlushComplete);
        }

        /// <summary>
        /// Runs after everything queued has been sent. The socket is taken out under the lock and
        /// disposed outside it, so a concurrent Close never disposes it twice.
        /// </summary>
        private void FlushComplete()
        {
            lock (iReceiveQueue)
            {
                iClosed = true;
            }

            TcpSocket socket = null;

            lock (iSocketLock)
            {
                if (iSocket != null)
                {
                    socket = iSocket;
                    iSocket = null;
                }
            }

            if (socket != null)
            {
                socket.Dispose();
            }

            iSendQueue.Clear(SocketError.Success);
            // Must come last: once the callback runs, the server may hand this session to a new
            // connection.
            iCallback(this);
        }

        /// <summary>
        /// Only one receiver is pending at a time. If none is waiting, or the waiting one needs
        /// more data, the buffer is queued and picked up by the next Read.
        /// </summary>
        private void ProcessReceive(byte[] aBuffer)
        {
            Receiver receiver = null;

            lock (iDiagnosticsLock)
            {
                // Another message was received.
                iDiagnosticsReceiveBytes += aBuffer.Length;
            }

            // Process the received message.

            lock (iReceiveQueue)
            {
                // Can we hand it to the session handler?
                if (iReceiver != null && iReceiver.Add(aBuffer))
                {
                    // The original reader has finished with the message.
                    // Save away any excess bytes for next call to Read.
                    if (iReceiver.Excess != null)
                    {
                        // Leftover bytes go to the back here, because the queue was empty while a
                        // receiver was waiting.
                        iReceiveQueue.AddLast(iReceiver.Excess);
                    }

                    // Have to do this call outside the lock.
                    receiver = iReceiver;
                    iReceiver = null;
                }

                // Else we're going to have to queue it.
                else
                {
                    iReceiveQueue.AddLast(aBuffer);
                }
            }

            // NOW call the handler.
            if (receiver != null)
            {
                // The callback usually starts another Read, which takes the receive queue lock, so
                // it runs outside the lock.
                receiver.InvokeCallback();
            }
        }

        /// <summary>
        /// The peer has gone. Queued input is dropped and a pending reader is told end of stream,
        /// so reads never hang after a close.
        /// </summary>
        private void ProcessClose()
        {
            Receiver receiver = null;

            // Clear out all the receive stuff.
            lock (iReceiveQueue)
            {
                iClosed = true;
                iReceiveQueue.Clear();
                receiver = iReceiver;
                iReceiver = null;
            }

            // Need to clear the send queue too.
            iSendQueue.Clear(SocketError.ConnectionReset);

            if (receiver != null)
            {
                receiver.InvokeEndOfStream();
            }
        }

        /// <summary>
        /// Choose the next message to send, and request a socket send with it.
        /// </summary>
        /// <returns>false if there wasn't a valid packet to send.</returns>
        /// <remarks>Must NOT call this within a lock because it will ultimately
        /// call SocketAsyncEventArgs.SetBuffer, and that isn't thread safe. <remarks/>
        /// <remarks>We don't need to, since we are called within the send queue lock.</remarks>
        private bool BeginSend()
        {
            // Get the next message that should be sent.
            byte[] message = iSendQueue.Read();

            // If we have null message there was an error.
            if (message == null)
            {
                // Returning false tells the send queue that nothing was started.
                return false;
            }

            /** 
             * This next part runs asynchronously because a Copy operation can cause
             * a deadlock between the SocketAsyncEventArgs lock and other internal locks.
             * The call SendAsync is inline where id doesn't cause a deadlock.
             */
            Task.Run(() =>
            {
                TcpSocket socket = null;

                lock (iSocketLock)
                {
                    socket = iSocket;
                }

                // If the socket has already been taken by Close or FlushComplete, the message is
                // dropped silently.
                if (socket != null)
                {
                    // Copy bytes to the static buffer.
                    Array.Copy(message, 0, iSendEventArgs.Buffer, iSendOffset, message.Length);

                    // Set the buffer.
                    iSendEventArgs.SetBuffer(iSendOffset, message.Length);

                    // Send the message.
                    socket.SendAsync();
                }
            });

            return true;
        }

        private void ProcessSend()
        {
            iSendQueue.SendComplete(iSendEventArgs.SocketError);
        }

        /// <summary>
        /// Takes queued buffers in order until the receiver completes. If the queue runs dry while
        /// the connection is open, the receiver is parked for ProcessReceive and Read returns at
        /// once. If it runs dry after close, the reader gets end of stream.
        /// </summary>
        private void Read(Receiver aReceiver)
        {
            while (true)
            {
                // Get the next available message.
                byte[] message;

                // Check the receive queue first.
                lock (iReceiveQueue)
                {
                    if (iReceiveQueue.Count == 0)
                    {
                        // Return if we're still open.
                        if (!iClosed)
                        {
                            iReceiver = aReceiver;
                            return;
                        }

                        // Else we have to call end of input.
                        break;
                    }

                    message = iReceiveQueue.First();
                    iReceiveQueue.RemoveFirst();
                }

                // Process the message.  Quit if the receiver has completed.
                if (aReceiver.Add(message))
                {
                    // Save away any excess bytes for next call to Read.
                    if (aReceiver.Excess != null)
                    {
                        lock (iReceiveQueue)
                        {
                            // Leftover bytes go back to the front so they are read before later
                            // data.
                            iReceiveQueue.AddFirst(aReceiver.Excess);
                        }
                    }

                    // Call the completion action outside of the receive queue lock,
                    // as it will probably call this method again in the same context.
                    aReceiver.InvokeCallback();
                    return;
                }
            }

            aReceiver.InvokeEndOfStream();
        }

        /// <summary>
        /// With exactly one segment, the caller gets that queued array itself, not a copy.
        /// </summary>
        private byte[] Concatenate(IEnumerable<byte[]> aSegments, int aTotal)
        {
            int count = aSegments.Count();

            // Simple case of no segments.
            if (count == 0)
            {
                return new byte[0];
            }

            // Simple case of only one segment.
            if (count == 1)
            {
                return aSegments.First();
            }

            // Concatenate all segments into one big array.
            byte[] result = new byte[aTotal];
            int offset = 0;

            foreach (byte[] segment in aSegments)
            {
                Array.Copy(segment, 0, result, offset, segment.Length);
                offset += segment.Length;
            }

            return result;
        }

        /// <summary>
        /// The caller must make sure aBuffer has room for aTotal bytes starting at aOffset.
        /// </summary>
        private void Concatenate(IEnumerable<byte[]> aSegments, int aTotal, byte[] aBuffer, int aOffset)
        {
            // Concatenate all segments into one big array.
            int offset = aOffset;

            foreach (byte[] segment in aSegments)
            {
                Array.Copy(segment, 0, aBuffer, offset, segment.Length);
                offset += segment.Length;
            }
        }

        private IEnumerable<string> Stringify(IEnumerable<byte[]> aSegments)
        {
            foreach (byte[] segment in aSegments)
            {
                yield return Encoding.ASCII.GetString(segment);
            }
        }

        // Concatenate bytes into a string and strip any trailing \r character.
        private string ConcatenateLine(IEnumerable<byte[]> aSegments, int aTotal, Encoding aEncoding)
        {
            int count = aSegments.Count();

            // Simple case of no segments.
            if (count == 0)
            {
                return string.Empty;
            }

            // Simple case of only one segment.
            if (count == 1)
            {
                byte[] segment = aSegments.First();
                int length = segment.Length;

                // Already checked for empty message.
                if (length == 0)
                {
                    // Should never happen, but just to be sure.
                    return string.Empty;
                }

                // Check for terminating \r\n.
                if (segment[length - 1] == kCarriageReturn)
                {
                    if (--length == 0)
                    {
                        return string.Empty;
                    }

                    return aEncoding.GetString(segment, 0, length);
                }

                return aEncoding.GetString(segment);
            }

            // Concatenate all segments into one big array.
            StringBuilder result = new StringBuilder(aTotal);

            // Start by concatenating all but the last segment.
            Decoder decoder = aEncoding.GetDecoder();

            foreach (byte[] segment in aSegments.Take(count - 1))
            {
                // One decoder is shared by all segments, so a multi-byte character that spans two
                // segments is decoded as one character.
                AppendDecoded(result, decoder, aEncoding, segment, segment.Length, false);
            }

            // Handle the last segment separately because it might include the
            // terminating \r\n that we must strip off.
            byte[] last = aSegments.Last();
            int last_length = last.Length;

            // Check for empty message.
            if (last_length == 0)
            {
                return result.ToString();
            }

            // Check for terminating \r\n.
            if (last[last_length - 1] == kCarriageReturn)
            {
                // Check for zero length message.
                if (--last_length == 0)
                {
                    return result.ToString();
                }

                AppendDecoded(result, decoder, aEncoding, last, last_length, true);
                return result.ToString();
            }

            // No terminating \r.
            AppendDecoded(result, decoder, aEncoding, last, last_length, true);
            return result.ToString();
        }

        private static void AppendDecoded(StringBuilder aResult, Decoder aDecoder, Encoding aEncoding, byte[] aBytes, int aCount, bool aFlush)
        {
            char[] chars = new char[aEncoding.GetMaxCharCount(aCount)];
            int written = aDecoder.GetChars(aBytes, 0, aCount, chars, 0, aFlush);
            aResult.Append(chars, 0, written);
        }

        private void WriteLine(byte[] aValue, byte[] aNewline)
        {
            iSendQueue.Write(aValue);
            iSendQueue.Write(aNewline);
        }

        #region ITcpStream Members

        public CancellationToken CancellationToken
        {
            get
            {
                return iCancellationToken;
            }
        }

        /// <summary>
        /// Payloads larger than the send window are split into copies of at most iSendCount bytes.
        /// For example, 600000 bytes with a 262144-byte window become 262144, 262144 and 75856. A
        /// payload that fits is queued without copying, so the caller must not change it
        /// afterwards.
        /// </summary>
        public void Write(byte[] aBuffer)
        {
            if (aBuffer == null)
            {
                return;
            }

            // Break packet into smaller chunks if necessary.
            int bytes = aBuffer.Length;

            if (bytes > iSendCount)
            {
                // Break messages up if bigger than our buffer.
                int offset = 0;

                while (bytes > iSendCount)
                {
                    // Get a fresh buffer to send because this message may be queued for a while.
                    byte[] message = new byte[iSendCount];

                    // Copy bytes to the buffer.
                    Array.Copy(aBuffer, offset, message, 0, iSendCount);

                    // Put it on the queue.
                    iSendQueue.Write(message);

                    offset += iSendCount;
                    bytes -= iSendCount;
                }

                if (bytes > 0)
                {
                    // Get a fresh buffer to send because this message may be queued for a while.
                    byte[] message = new byte[bytes];

                    // Copy bytes to the message buffer.
                    Array.Copy(aBuffer, offset, message, 0, bytes);

                    // Put it on the queue.
                    iSendQueue.Write(message);
                }
            }

            else if (bytes > 0)
            {
                iSendQueue.Write(aBuffer);
            }
        }

        public void Write(IEnumerable<byte[]> aBuffers)
        {
            if (aBuffers == null)
            {
                return;
            }

            foreach (byte[] buffer in aBuffers)
            {
                Write(buffer);
            }
        }

        public void Write(byte[] aBuffer, int aOffset, int aBytes)
        {
            if (aBuffer == null)
            {
                return;
            }

            // Break packet into smaller chunks if necessary.
            int bytes = aBytes;

            if (bytes > iSendCount)
            {
                // Break messages up if bigger than our buffer.
                int offset = aOffset;

                while (bytes > iSendCount)
                {
                    // Get a fresh buffer to send because this message may be queued for a while.
                    byte[] message = new byte[iSendCount];

                    // Copy bytes to the buffer.
                    Array.Copy(aBuffer, offset, message, 0, iSendCount);

                    // Put it on the queue.
                    iSendQueue.Write(message);

                    offset += iSendCount;
                    bytes -= iSendCount;
                }

                if (bytes > 0)
                {
                    // Get a fresh buffer to send because this message may be queued for a while.
                    byte[] message = new byte[bytes];

                    // Copy bytes to the message buffer.
                    Array.Copy(aBuffer, offset, message, 0, bytes);

                    // Put it on the queue.
                    iSendQueue.Write(message);
                }
            }

            else if (bytes > 0)
            {
                // Only a whole array is queued without copying; any slice is copied so the caller
                // can reuse its buffer.
                if (aOffset == 0 && aBytes == aBuffer.Length)
                {
                    // buffer not only needs no copying, it can be written directly.
                    iSendQueue.Write(aBuffer);
                }
                else
                {
                    // Get a fresh buffer to send because this message may be queued for a while.
                    byte[] message = new byte[bytes];

                    // Copy bytes to the message buffer.
                    Array.Copy(aBuffer, aOffset, message, 0, bytes);

                    // Put it on the queue.
                    iSendQueue.Write(message);
                }
            }
        }

        /// <summary>
        /// An empty or null value writes nothing, not even the line ending.
        /// </summary>
        public void WriteLineCrLf(string aValue, Encoding aEncoding)
        {
            if (aValue != null && aValue.Length > 0)
            {
                iSendQueue.Write(aEncoding.GetBytes(aValue));
                iSendQueue.Write(new byte[] { (byte)'\r', (byte)'\n' });
            }
        }

        public void WriteLineLf(string aValue, Encoding aEncoding)
        {
            if (aValue != null && aValue.Length > 0)
            {
                iSendQueue.Write(aEncoding.GetBytes(aValue));
                iSendQueue.Write(new byte[] { (byte)'\n' });
            }
        }

        /// <summary>
        /// Blocks the calling thread until the queue drains. Do not call it from a send or receive
        /// completion callback.
        /// </summary>
        public void Flush()
        {
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                iSendQueue.Flush(() => { done.Set(); });
                done.WaitOne();
            }
        }

        public void ReadHeaders(Action<IEnumerable<string>> aCallback)
        {
            // Our recever action is to call the caller's action when done.
            Read(new ReceiverHeaders
            (
                delegate(IEnumerable<byte[]> segments, int total)
                {
                    // Check for stream closure.
                    if (segments == null)
                    {
                        aCallback(null);
                        return;
                    }

                    // Turn the byte[] segments into a string.
                    aCallback(Stringify(segments));
                }
            ));
        }

        public void ReadExact(Action<byte[]> aCallback, int aBytes)
        {
            // Our recever action is to call the caller's action when done.
            Read(new ReceiverExact
            (
                delegate(IEnumerable<byte[]> segments, int total)
                {
                    // Check for stream closure.
                    if (segments == null)
                    {
                        aCallback(null);
                        return;
                    }

                    aCallback(Concatenate(segments, total));
                },
                aBytes
            ));
        }

        public void ReadAtMost(Action<int> aCallback, byte[] aBuffer, int aOffset, int aBytes)
        {
            // Our recever action is to call the caller's action when done.
            Read(new ReceiverAtMost
            (
                delegate(IEnumerable<byte[]> segments, int total)
                {
                    // Check for stream closure.
                    if (segments == null)
                    {
                        // Zero bytes means the stream has ended.
                        aCallback(0);
                        return;
                    }

                    // Replace passed buffer with new data.
                    Concatenate(segments, total, aBuffer, aOffset);
                    aCallback(total);
                },
                aBytes
            ));
        }

        public void ReadUntil(Action<byte[]> aCallback, byte aSeparator)
        {
            // Our recever action is to call the caller's action when done.
            Read(new ReceiverUntil
            (
                delegate(IEnumerable<byte[]> segments, int total)
                {
                    // Check for stream closure.
                    if (segments == null)
                    {
                        aCallback(null);
                        return;
                    }

                    aCallback(Concatenate(segments, total));
                },
                aSeparator
            ));
        }

        public void ReadLine(Action<string> aCallback, Encoding aEncoding)
        {
            // Our recever action is to call the caller's action when done.
            Read(new ReceiverUntil
            (
                delegate(IEnumerable<byte[]> segments, int total)
                {
                    // Check for stream closure.
                    if (segments == null)
                    {
                        aCallback(null);
                        return;
                    }

                    aCallback(ConcatenateLine(segments, total, aEncoding));
                },
                kNewline
            ));
        }

        /// <summary>
        /// Only the socket is released here. The session goes back to the pool later, through
        /// ProcessClose and then HandlerComplete.
        /// </summary>
        public void Close()
        {
            TcpSocket socket = null;

            lock (iSocketLock)
            {
                if (iSocket != null)
                {
                    socket = iSocket;
                    iSocket = null;
                }
            }

            if (socket != null)
            {
                socket.Dispose();
            }

            // Record the socket close.
            lock (iDiagnosticsLock)
            {
                ++iDiagnosticsCloseCount;
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Frees the event args only; the shared buffer belongs to the server.
        /// </summary>
        public void Dispose()
        {
            iReceiveEventArgs.Dispose();
            iSendEventArgs.Dispose();
        }

        #endregion
    }
}
