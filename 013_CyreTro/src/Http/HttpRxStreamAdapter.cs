/*
 * Exposes a request body of known length as a read-only, blocking Stream over the callback-based
 * TCP stream. Reads are capped at the bytes still owed, and when that count reaches zero the
 * owning request is closed, which lets the next request on the connection be parsed. Closing or
 * flushing drains and discards any unread body bytes, so the connection stays aligned on the next
 * request line. Seeking, writing, length and the Begin/End calls all throw NotSupportedException.
 */
using System;
using System.IO;
using System.Threading;

using CyreTro.Tcp;

using System.Diagnostics.CodeAnalysis;

namespace CyreTro.Http
{
    internal class HttpRxStreamAdapter
        : Stream
    {
        private readonly ITcpStream iStream;
        private readonly IHttpRxStream iRequest;
        /// <summary>
        /// Body bytes not yet consumed; zero means the body is finished.
        /// </summary>
        private int iBytes;

        public HttpRxStreamAdapter(
            ITcpStream aStream, IHttpRxStream aRequest, int aBytes)
        {
            iStream = aStream;
            iRequest = aRequest;
            iBytes = aBytes;
            // An empty body finishes the request immediately, without any read.
            if (iBytes == 0) iRequest.StreamClose();
        }

        /// <summary>
        /// Closing the body means draining it; Dispose leads here as well, since Stream.Dispose
        /// calls Close.
        /// </summary>
        public override void Close()
        {
            Flush();
        }

        public override void Flush()
        {
            // For example, with Content-Length 10000 and 3000 bytes already read, this reads 4096
            // and then 2904 bytes into a scratch buffer and discards them.
            if (iBytes > 0)
            {
                using (var wait = new AutoResetEvent(false))
                {
                    var buffer = new byte[4096];
                    while (iBytes > 0)
                    {
                        iStream.ReadAtMost((bytes) =>
                        {
                            // A zero-byte read means the peer ended the stream; the rest of the
                            // body is abandoned so the loop ends.
                            if (bytes == 0)
                            {
                                iBytes = 0;
                            }
                            else
                            {
                                // Each read is capped at the body bytes left, so a pipelined next
                                // request behind this body is left unread.
                                iBytes -= bytes;
                            }
                            wait.Set();
                        }, buffer, 0, Math.Min(4096, iBytes));
                        try
                        {
                            wait.Wait(iStream.CancellationToken);
                        }
                        catch (OperationCanceledException)
                        {
                            // On cancellation the TCP stream is closed, and the wait continues
                            // until the pending read reports, so the callback never signals a
                            // disposed event.
                            iStream.Close();
                            wait.WaitOne();
                        }
                    }
                }
                // Reached only when there was something to drain; a body already at zero closed
                // the request earlier.
                iRequest.StreamClose();
            }
        }

        #region Illegal operations
        public override long Seek(long aOffset, SeekOrigin aOrigin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long aValue)
        {
            throw new NotSupportedException();
        }
        #endregion

        public override int Read(byte[] aBuffer, int aOffset, int aCount)
        {
            var count = aCount;
            // For example, asking for 8192 bytes with 100 left reads at most 100, so bytes of a
            // following request are not consumed.
            if (count > iBytes) count = iBytes;
            if (count > 0)
            {
                var bytes = 0;
                using (var done = new ManualResetEvent(false))
                {
                    iStream.ReadAtMost((n) =>
                    {
                        bytes = n;
                        done.Set();
                    }, aBuffer, aOffset, count);
                    try
                    {
                        done.Wait(iStream.CancellationToken);
                    }
                    catch (OperationCanceledException)
                    {
                        iStream.Close();
                        done.WaitOne();
                    }
                }
                // Also reached after cancellation, using whatever count the read callback
                // reported.
                iBytes -= bytes;
                if (iBytes == 0) iRequest.StreamClose();
                return bytes;
            }
            // Zero signals end of body to the caller.
            return 0;
        }

        #region Illegal operations
        public override void Write(byte[] aBuffer, int aOffset, int aCount)
        {
            throw new NotSupportedException();
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override IAsyncResult BeginRead(byte[] aBuffer, int aOffset, int aCount, AsyncCallback aCallback, object aState)
        {
            throw new NotSupportedException();
        }

        public override int EndRead(IAsyncResult aAsyncResult)
        {
            throw new NotSupportedException();
        }

        public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            throw new NotSupportedException();
        }

        public override void EndWrite(IAsyncResult aAsyncResult)
        {
            throw new NotSupportedException();
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }
        #endregion
    }
}
