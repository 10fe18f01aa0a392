/*
 * Disposable transport controller that also exposes a watchable snapshot of media presets.
 */
using System;

namespace CyreTro.Os.App
{
    public interface ISourceController : ITransportController, IDisposable
    {
        IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot { get; }
    }
}
