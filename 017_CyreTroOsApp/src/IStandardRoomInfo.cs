/*
 * Disposable room info view: a plain name, a watchable active flag, and watchable channel,
 * details, metadata and metatext.
 */
using System;

namespace CyreTro.Os.App
{
    public interface IStandardRoomInfo : IDisposable
    {
        string Name { get; }
        IWatchable<bool> Active { get; }

        IWatchable<IInfoChannel> Channel { get; }
        IWatchable<IInfoDetails> Details { get; }
        IWatchable<IInfoMetadata> Metadata { get; }
        IWatchable<IInfoMetatext> Metatext { get; }
    }
}
