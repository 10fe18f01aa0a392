using System;
using CyreTro.Os.App;

namespace teldaBex.DeviceUpdates
{
    /// <summary>
    /// Disposing ends watching of updatable devices.
    /// </summary>
    public interface IUpdatableDeviceWatcher : IDisposable
    {  
        IWatchableUnordered<IUpdatableDevice> Devices { get; }
    }
}
