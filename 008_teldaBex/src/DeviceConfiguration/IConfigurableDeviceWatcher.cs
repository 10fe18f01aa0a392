/*
 * Disposable watcher that publishes the configurable devices it tracks as an unordered watchable
 * collection.
 */
using System;
using CyreTro.Os.App;

namespace teldaBex.DeviceConfiguration
{
    public interface IConfigurableDeviceWatcher : IDisposable
    {
        IWatchableUnordered<IConfigurableDevice> Devices { get; }
    }
}
