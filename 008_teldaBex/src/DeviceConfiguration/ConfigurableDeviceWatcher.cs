/*
 * Registers itself as a watcher of the topology's device collection and mirrors those devices into
 * a watchable collection of ConfigurableDevice wrappers keyed by MAC address. Registration is
 * scheduled on the watchable thread from the constructor, so adds and removes arrive later as
 * watcher callbacks. A device without a MAC address is logged and skipped. Entries leave the map
 * only at Dispose, which unregisters, disposes each wrapper and then the collection.
 */
using System;
using System.Collections.Generic;
using meldaTo;
using CyreTro.Os.App;

namespace teldaBex.DeviceConfiguration
{
    /// <summary>
    /// Keeps one ConfigurableDevice per MAC address for the life of this watcher; a device leaving the
    /// topology is detached, and one coming back under the same MAC is reattached.
    /// </summary>
    public class ConfigurableDeviceWatcher : IUnorderedWatcher<IVolkanoDevice>, IConfigurableDeviceWatcher
    {
        private readonly ILog log;
        private readonly IWatchableThread thread;
        private readonly ITopologyVolkano topologyVolkano;
        private readonly IEnumerable<string> supportedStreamingServiceIds;
        /// <summary>
        /// Keyed by MAC address, not by UDN, so a device that reappears with a new UDN but the same
        /// MAC maps back to its old wrapper.
        /// </summary>
        private readonly Dictionary<string, ConfigurableDevice> deviceList;
        private readonly WatchableUnordered<IConfigurableDevice> watchableDevices;

        public ConfigurableDeviceWatcher(ILog log, IWatchableThread thread, ITopologyVolkano topologyVolkano, IEnumerable<string> supportedStreamingServiceIds)
        {
            this.log = log;
            this.thread = thread;
            this.topologyVolkano = topologyVolkano;
            this.supportedStreamingServiceIds = supportedStreamingServiceIds;
            this.deviceList = new Dictionary<string, ConfigurableDevice>();
            this.watchableDevices = new WatchableUnordered<IConfigurableDevice>(thread);

            // Scheduled rather than run inline, so no UnorderedAdd can reach this object while the
            // constructor is still running.
            this.thread.Schedule(() => this.topologyVolkano.Devices.AddWatcher(this));
        }

        public IWatchableUnordered<IConfigurableDevice> Devices => watchableDevices;

        /// <summary>
        /// The open, initialised and close notifications need no action, because the map is kept
        /// only by UnorderedAdd and UnorderedRemove.
        /// </summary>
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
            var macAddress = item.MacAddress;
            if (string.IsNullOrEmpty(macAddress))
            {
                log.With(nameof(ConfigurableDeviceWatcher), nameof(UnorderedAdd)).Write($"Device with UDN: '{item.Udn}' is not reporting a MacAddress. Ignoring device.");
                return;
            }

            // For a MAC already seen, the existing wrapper is pointed at the new device object.
            // Watchers of Devices therefore see no second item for that MAC.
            if (deviceList.TryGetValue(macAddress, out var device))
            {
                device.UpdateUnderlyingDevice(item);
            }
            else
            {
                device = new ConfigurableDevice(item, thread, log, supportedStreamingServiceIds);
                deviceList[macAddress] = device;
                // Each MAC is added to the watchable collection once, on its first appearance.
                watchableDevices.Add(device);
            }
        }

        public void UnorderedRemove(IVolkanoDevice item)
        {
            // The entry stays in the map and the collection with a null underlying device, ready
            // for a later add under the same MAC.
            if (!string.IsNullOrEmpty(item.MacAddress) && deviceList.TryGetValue(item.MacAddress, out var device))
            {
                device.UpdateUnderlyingDevice(null);
            }
        }

        public void Dispose()
        {
            // Unregistering is handed to the watchable thread, the same thread that registration
            // used.
            thread.Execute(() => topologyVolkano.Devices.RemoveWatcher(this));
            foreach (var device in deviceList.Values)
            {
                device.Dispose();
            }
            // Cleared after disposal so the map holds no disposed wrappers.
            deviceList.Clear();
            watchableDevices.Dispose();
        }
    }
}
