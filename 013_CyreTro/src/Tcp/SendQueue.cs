/*
 * Bounded outgoing byte queue between writer threads and an asynchronous send loop, plus an
 * immutable snapshot of its counters. Write enqueues a buffer, blocking while the queued bytes
 * would exceed the limit, and starts the send function when no send is in progress; the function's
 * return value records whether a send is now running. Read hands out queued buffers one at a time,
 * and SendComplete restarts the send function after each completed send. Flush registers a
 * callback that runs once Read finds the queue drained or Clear empties it. Clear or a send error
 * stores a socket error that makes later Writes throw, and one lock guards all state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace CyreTro.Tcp
{
    /// <summary>
    /// Values are captured once at construction, so a snapshot does not change while the queue
    /// keeps running.
    /// </summary>
    public class SendQueueDiagnostics : ISendQueueDiagnostics
    {
        private readonly int iFlushCount;
        private readonly int iFlushedCount;
        private readonly int iFullCount;
        private readonly int iClearCount;
        private readonly int iQueuedBytes;
        private readonly int iClearedBytes;
        private readonly int iSentBytes;
        private readonly int iCurrentBytes;

        public SendQueueDiagnostics(int aFlushCount, int aFlushedCount, int aFullCount, int aClearCount, int aQueuedBytes, int aClearedBytes, int aSentBytes, int aCurrentBytes)
        {
            iFlushCount = aFlushCount;
            iFlushedCount = aFlushedCount;
            iFullCount = aFullCount;
            iClearCount = aClearCount;
            iQueuedBytes = aQueuedBytes;
            iClearedBytes = aClearedBytes;
            iSentBytes = aSentBytes;
            iCurrentBytes = aCurrentBytes;
        }

        public int FlushCount
        {
            get { return iFlushCount; }
        }

        public int FlushedCount
        {
            get { return iFlushedCount; }
        }

        public int FullCount
        {
            get { return iFullCount; }
        }

        public int ClearCount
        {
            get { return iClearCount; }
        }

        public int QueuedBytes
        {
            get { return iQueuedBytes; }
        }

        public int ClearedBytes
        {
            get { return iClearedBytes; }
        }

        public int SentBytes
        {
            get { return iSentBytes; }
        }

        public int CurrentBytes
        {
            get { return iCurrentBytes; }
        }
    }

    internal class SendQueue
    {
        private readonly int iMaxBytes;
        private readonly System.Func<bool> iSend;

        private readonly object iLock;
        private readonly ManualResetEvent iWait;
        private readonly Queue<byte[]> iQueue;
        /// <summary>
        /// Sum of the lengths of the buffers in iQueue; this is the value compared against
        /// iMaxBytes.
        /// </summary>
        private volatile int iCount;
        /// <summary>
        /// Once it is not Success, Writes throw it and SendComplete stops sending.
        /// </summary>
        private SocketError iError;
        /// <summary>
        /// True while the send function reports a send in progress; it keeps Write from starting a
        /// second one.
        /// </summary>
        private bool iSending;
        /// <summary>
        /// Holds at most one pending flush callback.
        /// </summary>
        private System.Action iFlushCallback;

        private int iDiagnosticsFlushCount;
        private int iDiagnosticsFlushedCount;
        private int iDiagnosticsFullCount;
        private int iDiagnosticsClearCount;
        private int iDiagnosticsQueuedBytes;
        private int iDiagnosticsClearedBytes;
        private int iDiagnosticsSentBytes;

        public SendQueue(int aMaxBytes, System.Func<bool> aSend)
        {
            iMaxBytes = aMaxBytes;
            iSend = aSend;
            iLock = new object();
            iWait = new ManualResetEvent(false);
            iQueue = new Queue<byte[]>();
            iCount = 0;
            iError = SocketError.Success;
            iSending = false;
            iDiagnosticsFlushCount = 0;
            iDiagnosticsFlushedCount = 0;
            iDiagnosticsFullCount = 0;
            iDiagnosticsClearCount = 0;
            iDiagnosticsQueuedBytes = 0;
            iDiagnosticsClearedBytes = 0;
            iDiagnosticsSentBytes = 0;
        }

        public ISendQueueDiagnostics GetDiagnostics()
        {
            return new SendQueueDiagnostics(iDiagnosticsFlushCount, iDiagnosticsFlushedCount, iDiagnosticsFullCount, iDiagnosticsClearCount, 
                            iDiagnosticsQueuedBytes, iDiagnosticsClearedBytes, iDiagnosticsSentBytes, iCount);
        }

        /// <summary>
        /// Records aError, drops all queued bytes, wakes blocked writers so that they throw, and
        /// completes any pending flush; the callback runs after the lock is released.
        /// </summary>
        public void Clear(SocketError aError)
        {
            System.Action callback = null;
            lock (iLock)
            {
                iError = aError;
                iDiagnosticsClearedBytes += iCount;
                iDiagnosticsClearCount++;
                iQueue.Clear();
                iCount = 0;
                iWait.Set();
                callback = iFlushCallback;
                if (callback != null)
                {
                    iDiagnosticsFlushedCount++;
                }
                iFlushCallback = null;
                iSending = false;
            }
            if (callback != null)
            {
                callback();
            }
        }

        public void Write(byte[] aBuffer)
        {
            lock (iLock)
            {
                bool waiting = false;
                int total;
                for (;;)
                {
                    // Checked on every pass, so a writer woken by Clear or by a send error throws
                    // instead of queueing.
                    if (iError != SocketError.Success)
                    {
                        throw new SocketException((int)iError);
                    }
                    total = iCount + aBuffer.Length;
                    // Example: with a limit of 1000, 900 bytes queued and a 200-byte buffer give
                    // 1100, so the writer waits until Read dequeues enough.
                    if (total <= iMaxBytes)
                    {
                        break;
                    }
                    waiting = true;
                    // The reset happens while the lock is still held; Read and Clear need that
                    // lock to call Set, so no Set can be lost between this reset and the wait.
                    iWait.Reset();
                    // Gives up the lock taken by the enclosing lock statement so that readers can
                    // make room; it is re-entered before looping so the statement's exit stays
                    // balanced.
                    System.Threading.Monitor.Exit(iLock);
                    iWait.WaitOne();
                    System.Threading.Monitor.Enter(iLock);
                }
                if (waiting)
                {
                    // Counts Writes that had to wait at least once, not the number of waits.
                    iDiagnosticsFullCount++;
                }
                iDiagnosticsQueuedBytes += aBuffer.Count();
                iQueue.Enqueue(aBuffer);
                iCount = total;
                // Only a Write made while idle starts the send function; later buffers depend on
                // SendComplete to keep going.
                if (!iSending)
                {
                    try
                    {
                        iSending = iSend();
                    }
                    catch (SocketException e)
                    {
                        iSending = false;
                        iError = e.SocketErrorCode;
                        iQueue.Clear();
                        iCount = 0;
                        throw;
                    }
                }
            }
        }

        public void SendComplete(SocketError aError)
        {
            lock (iLock)
            {
                // After an earlier error, only mark the send loop idle.
                if (iError != SocketError.Success)
                {
                    iSending = false;
                }
                else if (aError != SocketError.Success)
                {
                    iSending = false;
                    iError = aError;
                    iQueue.Clear();
                    iCount = 0;
                    iWait.Set();
                }
                else
                {
                    try
                    {
                        // On success, continue with the next buffer; false means nothing was
                        // started.
                        iSending = iSend();
                    }
                    catch (SocketException e)
                    {
                        iSending = false;
                        iError = e.SocketErrorCode;
                        iQueue.Clear();
                        iCount = 0;
                        iWait.Set();
                    }
                }
            }
        }

        /// <summary>
        /// Called by the send side to get the next buffer. Returns null when nothing is queued, and
        /// at that point completes any pending flush outside the lock.
        /// </summary>
        public byte[] Read()
        {
            System.Action callback = null;
            lock (iLock)
            {
                if (iCount > 0)
                {
                    var buffer = iQueue.Dequeue();
                    iCount -= buffer.Length;
                    iDiagnosticsSentBytes += buffer.Length;
                    // Space has been freed, so waiting writers repeat their size check.
                    iWait.Set();
                    return buffer;
                }
                callback = iFlushCallback;
                if (callback != null)
                {
                    iDiagnosticsFlushedCount++;
                }
                iFlushCallback = null;
            }
            if (callback != null)
            {
                callback();
            }
            return null;
        }

        /// <summary>
        /// Runs aCallback at once when an error is stored or nothing is queued or being sent.
        /// Otherwise it stores the callback, replacing any that is already pending.
        /// </summary>
        public void Flush(System.Action aCallback)
        {
            lock (iLock)
            {
                iDiagnosticsFlushCount++;
                if (iError == SocketError.Success)
                {
                    if (iSending || iCount > 0)
                    {
                        iFlushCallback = aCallback;
                        return;
                    }
                }
                iDiagnosticsFlushedCount++;
            }
            aCallback();
        }
    }
}
