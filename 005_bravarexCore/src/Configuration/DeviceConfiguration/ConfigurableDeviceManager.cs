/*
 * Keeps a lock-guarded lookup of configurable devices keyed by UDN, filled by registering itself
 * as an unordered watcher on the injected watcher's device collection. The constructor only
 * schedules that registration on the watchable thread, so the dictionary starts empty and grows as
 * UnorderedAdd callbacks arrive. Lookups by UDN, product id or MAC address take the same lock and
 * return null when nothing matches. Dispose sets the disposed flag so a registration that has not
 * run yet is skipped, unregisters only if registration happened, then disposes the watcher and
 * empties the dictionary.
 */
using teldaBex.DeviceConfiguration;
using CyreTro.Os.App;
using System;
using System.Collections.Generic;

namespace bravarex.Core.Configuration.DeviceConfiguration
{
    internal class ConfigurableDeviceManager : IConfigurableDeviceManager, IUnorderedWatcher<IConfigurableDevice>, IDisposable
    {
        /// <summary>
        /// Guards every read and write of devices, because additions arrive through watcher
        /// callbacks while lookups may come from other threads.
        /// </summary>
        private readonly object devicesLock;
        private readonly IWatchableThread thread;
        private readonly IConfigurableDeviceWatcher configurableDeviceWatcher;
        private readonly Dictionary<string, IConfigurableDevice> devices;

        /// <summary>
        /// Read inside the scheduled registration, so a Dispose that runs first stops the manager
        /// from ever attaching to the watcher.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Set only after AddWatcher succeeds, so Dispose calls RemoveWatcher only when there is a
        /// registration to undo.
        /// </summary>
        private bool isWatching;

        public ConfigurableDeviceManager(IConfigurableDeviceWatcher configurableDeviceWatcher, IWatchableThread thread)
        {
            this.thread = thread;
            this.configurableDeviceWatcher = configurableDeviceWatcher;

            devicesLock = new object();
            devices = new Dictionary<string, IConfigurableDevice>();

            // Start watching configurable devices on watchable thread.
            this.thread.Schedule(() =>
            {
                if (!disposed)
                {
                    this.configurableDeviceWatcher.Devices.AddWatcher(this);
                    isWatching = true;
                }
            });
        }

        public void UnorderedClose()
        {
        }

        public void UnorderedInitialised()
        {
        }

        public void UnorderedOpen()
        {
        }

        public void UnorderedAdd(IConfigurableDevice item)
        {
            string udn = item.Udn;
            lock (devicesLock)
            {
                // Dictionary.Add throws ArgumentException if a second device with the same Udn is
                // added.
                devices.Add(udn, item);
            }
        }

        public void UnorderedRemove(IConfigurableDevice item)
        {
            // It's currently not expected that the configurable device will be removed while
            // the ConfigurableDeviceManager still exists.
            Do.Assert(false, "It's not expected that the configurable device will ever disappear.");
        }

        /// <summary>
        /// Gets the device by UDN.
        /// </summary>
        /// <param name="udn">UDN.</param>
        /// <returns>IConfigurableDevice.</returns>
        public IConfigurableDevice? GetDeviceByUdn(string udn)
        {
            IConfigurableDevice? device;
            lock (devicesLock)
            {
                // TryGetValue leaves device null when the UDN is absent, which becomes the null
                // result.
                devices.TryGetValue(udn, out device);
            }

            return device;
        }

        /// <summary>
        /// Gets the device by product identifier.
        /// </summary>
        /// <param name="productId">Product identifier.</param>
        /// <returns>IConfigurableDevice.</returns>
        public IConfigurableDevice? GetDeviceByProductId(string productId)
        {
            lock (devicesLock)
            {
                // Linear scan; if several devices share a product id, the first one in the
                // dictionary's enumeration order is returned.
                foreach (var device in devices.Values)
                {
                    if (device.ProductId == productId)
                    {
                        return device;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the device by MAC address.
        /// </summary>
        /// <param name="macAddress">MAC address.</param>
        /// <returns>IConfigurableDevice.</returns>
        public IConfigurableDevice? GetDeviceByMacAddress(string macAddress)
        {
            lock (devicesLock)
            {
                foreach (var device in devices.Values)
                {
                    if (device.MacAddress == macAddress)
                    {
                        return device;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets all configurable devices.
        /// </summary>
        /// <returns>List&lt;IConfigurableDevice&gt;.</returns>
        public List<IConfigurableDevice> GetAllDevices()
        {
            lock (devicesLock)
            {
                // The copy is built inside the lock, so callers can enumerate it without holding
                // the lock and it does not change when devices are added later.
                List<IConfigurableDevice> devicesCopy = new List<IConfigurableDevice>();

                foreach (var device in devices.Values)
                {
                    devicesCopy.Add(device);
                }

                return devicesCopy;
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                disposed = true;
                if (isWatching)
                {
                    // Removes the watcher on the same watchable thread that added it.
                    thread.Execute(() =>
                    {
                        configurableDeviceWatcher.Devices.RemoveWatcher(this);
                    });
                }
                configurableDeviceWatcher.Dispose();
                devices.Clear();
            }
        }
    }
}
