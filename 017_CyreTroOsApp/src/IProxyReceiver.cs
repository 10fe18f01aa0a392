/*
 * Receiver proxy contract: protocol info, watchable metadata and transport state, and async play,
 * stop and disconnect commands, where one Play overload also takes the sender metadata to play.
 */
using System;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    public interface IProxyReceiver : IProxy, IDisposable
    {
        string ProtocolInfo { get; }
        IWatchable<IInfoMetadata> Metadata { get; }
        IWatchable<string> TransportState { get; }

        Task Play();
        Task Play(ISenderMetadata aMetadata);
        Task Stop();
        Task Disconnect();
    }
}
