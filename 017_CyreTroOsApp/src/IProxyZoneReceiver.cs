/*
 * Disposable proxy exposing a single watchable string, Sender.
 */
using System;

namespace CyreTro.Os.App
{
    public interface IProxyZoneReceiver : IProxy, IDisposable
    {
        IWatchable<string> Sender { get; }
    }
}
