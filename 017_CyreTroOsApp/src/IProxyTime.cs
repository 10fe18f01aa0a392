/*
 * Disposable proxy exposing two watchable unsigned values, Duration and Seconds.
 */
using System;

namespace CyreTro.Os.App
{
    public interface IProxyTime : IProxy, IDisposable
    {
        IWatchable<uint> Duration { get; }
        IWatchable<uint> Seconds { get; }
    }
}
