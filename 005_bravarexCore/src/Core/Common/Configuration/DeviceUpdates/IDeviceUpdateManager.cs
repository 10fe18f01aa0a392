/*
 * Contract for starting a device update by MAC address and update type, with disposal required
 * through IDisposable.
 */
using System;
using teldaBex.DeviceUpdates;

namespace Core.Common.Configuration.DeviceUpdates
{
    public interface IDeviceUpdateManager : IDisposable
    {
        void UpdateDevice(string macAddress, EDeviceUpdateType updateType);
    }
}
