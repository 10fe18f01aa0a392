/*
 * Republishes the devices reported by the topology's device collection as a watchable set of
 * updatable devices, one wrapper per MAC address. The constructor schedules this object's
 * registration as a watcher on the thread. After that, add callbacks either create and publish a
 * new wrapper or swap the new device into the existing wrapper. Remove callbacks detach the device
 * from its wrapper but leave the wrapper in the published set. Dispose unregisters, disposes every
 * wrapper, and then disposes the published collection.
 */
using System;
using System.Collections.Generic;
using meldaTo;
using CyreTro.Os;
using CyreTro.Os.App;

namespace teldaBex.DeviceUpdates
{
    public interface IUpdatableDeviceWatcher : IDisposable
    {
        IWatchableUnordered<IUpdatableDevice> Devices { get; }
    }

    public class UpdatableDeviceWatcher : IUnorderedWatcher<IVolkanoDevice>, IUpdatableDeviceWatcher
    {
        private readonly ILog log;
        private readonly IWatchableThread thread;
        private readonly ITopologyVolkano topologyVolkano;

        /// <summary>
        /// Keyed by MAC address, so a device that goes away and comes back reuses the same wrapper.
        /// Entries are only cleared on disposal.
        /// </summary>
        private readonly Dictionary<string, UpdatableDevice> deviceList;
        private readonly WatchableUnordered<IUpdatableDevice> watchableUpdatableDevices; 

        public UpdatableDeviceWatcher(ILog log, IWatchableThread thread, ITopologyVolkano topologyVolkano)
        {
            this.log = log;
            this.thread = thread;
            this.topologyVolkano = topologyVolkano;
            this.deviceList = new Dictionary<string, UpdatableDevice>();
            this.watchableUpdatableDevices = new WatchableUnordered<IUpdatableDevice>(this.thread);

            // Registration runs on the watchable thread rather than inline, so add and remove
            // callbacks start only once the scheduled work runs.
            this.thread.Schedule(() => this.topologyVolkano.Devices.AddWatcher(this));
        }

        public IWatchableUnordered<IUpdatableDevice> Devices => this.watchableUpdatableDevices;

        public void UnorderedOpen()
        {
        }

        public void UnorderedInitialised()
        {
        }

        public void UnorderedClose()
        {
        }

        public void UnorderedAdd(IVolkanoDevice item)
        {
            //Check if already added else add a new device
            var macAddress = item.MacAddress;
            // A device without a MAC address has no key and is skipped. The log shows its UDN, or
            // "Unknown" when that is empty too.
            if (string.IsNullOrEmpty(macAddress))
            {
                var deviceId = string.IsNullOrEmpty(item.Udn) ? "Unknown" : item.Udn;
                this.log.With(nameof(UpdatableDeviceWatcher), nameof(UnorderedAdd)).Write($"Device with UDN: '{deviceId}' is not reporting a MacAddress. Ignoring device.");
                return;
            }

            if (deviceList.ContainsKey(macAddress))
            {
                // A second add for a known MAC address replaces the wrapped device in place. No
                // new entry is published to Devices.
                deviceList[macAddress].UpdateUnderlyingDevice(item);
            }
            else
            {
                var device = new UpdatableDevice(item, this.thread, this.log);
                deviceList[macAddress] = device;
                watchableUpdatableDevices.Add(device);
            }            
        }

        public void UnorderedRemove(IVolkanoDevice item)
        {
            //Check if device exists else do nothing
            var macAddress = item.MacAddress;
            if (string.IsNullOrEmpty(macAddress))
            {
                return;
            }
            
            if (deviceList.ContainsKey(macAddress))
            {
                // Passing null detaches the device while the wrapper stays in Devices, ready to be
                // refilled by a later add with the same MAC address.
                deviceList[macAddress].UpdateUnderlyingDevice(null);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                // Unregistering comes before the wrappers are disposed in this sequence.
                this.thread.Execute(() => this.topologyVolkano.Devices.RemoveWatcher(this));

                foreach (var device in deviceList.Values)
                {
                    device.Dispose();
                }
                deviceList.Clear();

                watchableUpdatableDevices.Dispose();
            }
        }
    }
}
