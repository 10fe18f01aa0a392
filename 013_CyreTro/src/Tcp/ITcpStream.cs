/*
 * Declares the TCP contracts: a stream with callback-based reads, a session handler, a server with
 * its factory, and session and send-queue counters. It also holds IPAddressPortable, the address
 * wrapper the server factory takes.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace CyreTro.Tcp
{
    public interface ITcpStream
    {
        CancellationToken CancellationToken { get; }
        void Write(byte[] aBuffer);
        void Write(IEnumerable<byte[]> aBuffers);
        void Write(byte[] aBuffer, int aOffset, int aBytes);
        void Flush();
        /// <summary>
        /// The header lines arrive through the callback rather than as a return value.
        /// </summary>
        void ReadHeaders(Action<IEnumerable<string>> aCallback);
        /// <summary>
        /// Reads up to aBytes into aBuffer starting at aOffset, and reports the count actually read
        /// through the callback.
        /// </summary>
        void ReadAtMost(Action<int> aCallback, byte[] aBuffer, int aOffset, int aBytes);
        void Close();
    }

    public interface ITcpSessionHandler
    {
        /// <summary>
        /// aCallback must be invoked exactly once when the session is finished with the stream.
        /// </summary>
        void Process(ITcpStream aStream, Action aCallback);
    }

    public interface ITcpServer : IDisposable
    {
        uint Port { get; }
        void Suspend();
        void Resume();
        /// <summary>
        /// One entry per session, each exposing open, close and received-byte counts.
        /// </summary>
        IEnumerable<ITcpSessionDiagnostics> GetDiagnostics();
    }

    public interface ITcpServerFactory
    {
        ITcpServer Create(CyreTro.Os.App.IPAddressPortable aAddress, uint aPort, uint aMaxConnections, ITcpSessionHandler aSessionHandler);
    }

    public interface ITcpSessionDiagnostics
    {
        int OpenCount { get; }
        int CloseCount { get; }
        int ReceiveBytes { get; }
    }

    public interface ISendQueueDiagnostics
    {
        int FlushCount { get; }
        int FlushedCount { get; }
        int FullCount { get; }
        int ClearCount { get; }
        int QueuedBytes { get; }
        int ClearedBytes { get; }
        int SentBytes { get; }
        int CurrentBytes { get; }
    }
}

namespace CyreTro.Os.App
{
    /// <summary>
    /// An IP address as the portable layers pass it around; its text form is the address's.
    /// </summary>
    public class IPAddressPortable
    {
        /// <summary>
        /// The address is held as given. A null address makes ToString throw
        /// NullReferenceException.
        /// </summary>
        public IPAddressPortable(System.Net.IPAddress aAddress)
        {
            iAddress = aAddress;
        }

        public override string ToString()
        {
            return iAddress.ToString();
        }

        readonly System.Net.IPAddress iAddress;
    }
}
