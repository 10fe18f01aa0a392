/*
 * Lets code that writes to a Stream write the HTTP response body. Write, Flush and Close pass
 * through to the response stream's StreamWrite, StreamFlush and StreamClose. Read, Seek,
 * SetLength, Length and Position throw NotSupportedException, and the Can flags report a
 * write-only stream.
 */
using System;
using System.IO;

namespace CyreTro.Http
{
    /// <summary>
    /// Write-only response body stream: the twin of HttpRxStreamAdapter, forwarding writes, flushes
    /// and the close to the response.
    /// </summary>
    internal class HttpTxStreamAdapter : Stream
    {
        private readonly IHttpTxStream iStream;

        public HttpTxStreamAdapter(IHttpTxStream aStream)
        {
            iStream = aStream;
        }

        /// <summary>
        /// Stream.Dispose calls Close, so disposing this stream, for example at the end of a using
        /// block, also closes the response.
        /// </summary>
        public override void Close()
        {
            iStream.StreamClose();
        }

        public override void Flush()
        {
            iStream.StreamFlush();
        }

        public override void Write(byte[] aBuffer, int aOffset, int aCount)
        {
            // The buffer slice is passed through unchanged as offset and count, with no copying or
            // buffering here.
            iStream.StreamWrite(aBuffer, aOffset, aCount);
        }

        public override int Read(byte[] aBuffer, int aOffset, int aCount)
        {
            // Every read-side member throws, consistent with CanRead being false.
            throw new NotSupportedException();
        }

        public override long Seek(long aOffset, SeekOrigin aOrigin)
        {
            // The body is sent in order and has no known length, so seeking and resizing are
            // refused.
            throw new NotSupportedException();
        }

        public override void SetLength(long aValue)
        {
            throw new NotSupportedException();
        }

        public override bool CanRead
        {
            get { return false; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }
    }
}
