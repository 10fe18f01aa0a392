/*
 * Disposable watcher that publishes device support state changes, while CurrentDevice is read
 * synchronously.
 */
using System;
using CyreTro.Os.App;

namespace StreamingService
{
    internal interface IDeviceCapabilityWatcher : IDisposable
    {
        IObservable<EDeviceSupportState> State { get; }
        ITopologyGroup CurrentDevice { get; }
    }
}
