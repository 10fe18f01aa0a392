/*
 * Finds a configurable device by Udn, product id or MAC address, or returns all devices as a List.
 * It is IDisposable, so its owner ends its lifetime.
 */
using teldaBex.DeviceConfiguration;
using System;
using System.Collections.Generic;

namespace bravarex.Core.Configuration.DeviceConfiguration
{
    public interface IConfigurableDeviceManager : IDisposable
    {
        IConfigurableDevice GetDeviceByUdn(string udn);

        IConfigurableDevice GetDeviceByProductId(string productId);

        IConfigurableDevice GetDeviceByMacAddress(string macAddress);

        List<IConfigurableDevice> GetAllDevices();
    }
}
