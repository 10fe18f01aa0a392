/*
 * Combines support, thread watching, logging and disposal, and adds resume and suspend calls.
 */
using meldaTo;
using CyreTro.Os.App;
using CyreTro.Os.Support;
using System;

namespace bravarex.Core.Support
{
    public interface IBravarexSupport : ISupport, IWatchableThread, ILog, IDisposable
    {
        void Resume();

        void Suspend();
    }
}
