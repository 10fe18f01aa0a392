/*
 * Exposes the configuration of an underlying device: room name, sources, streaming services,
 * support status, factory reset and privacy acceptance. The constructor builds three configuration
 * helpers and two watchables on the shared thread, then hands the device to
 * UpdateUnderlyingDevice. Each device change handled in OnDeviceUpdated recomputes the support
 * flag and reason, then passes the device's proxies to the helpers. Setter methods just delegate
 * to those helpers, while reset and privacy calls use the proxies kept from the latest update.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using teldaBex.Common;
using teldaBex.DeviceConfiguration.ConfigurationValues;
using teldaBex.DeviceConfiguration.Components;
using CyreTro.Os;
using CyreTro.Os.App;

namespace teldaBex.DeviceConfiguration
{
    internal class ConfigurableDevice
        : ProductBase, IConfigurableDevice
    {
        private readonly SourceConfiguration sourceConfiguration;
        private readonly RoomInformationConfiguration roomInformationConfiguration;
        /// <summary>
        /// True only when a device is present, is the main one and itself reports configuration
        /// support; starts false.
        /// </summary>
        private readonly Watchable<bool> watchableSupportsConfiguration;
        private readonly StreamingServiceConfiguration streamingServiceConfiguration;
        /// <summary>
        /// Starts at None and is rewritten on every device update.
        /// </summary>
        private readonly Watchable<EUnsupportedConfigurationReason> watchableUnsupportedReason;

        /// <summary>
        /// Replaced on every device update and null when the device or its privacy service is
        /// missing.
        /// </summary>
        private IProxyPrivacy proxyPrivacy;
        private IProxyConfigApp proxyConfigApp;

        public ConfigurableDevice(IVolkanoDevice device, IWatchableThread thread, meldaTo.ILog log, IEnumerable<string> supportedStreamingServiceIds)
            : base(log, thread)
        {
            // All helpers and watchables are created before UpdateUnderlyingDevice runs below,
            // since the device update path writes to them.
            sourceConfiguration = new SourceConfiguration(Thread, Log);
            roomInformationConfiguration = new RoomInformationConfiguration(Thread, Log);
            streamingServiceConfiguration = new StreamingServiceConfiguration(Log, Thread, supportedStreamingServiceIds);
            watchableSupportsConfiguration = new Watchable<bool>(Thread, nameof(SupportsConfiguration), false);
            watchableUnsupportedReason = new Watchable<EUnsupportedConfigurationReason>(Thread, "UnsupportedREa", EUnsupportedConfigurationReason.None);

            UpdateUnderlyingDevice(device);
        }

        public IWatchable<bool> SupportsConfiguration => watchableSupportsConfiguration;
        public IWatchable<EUnsupportedConfigurationReason> UnsupportedReason => watchableUnsupportedReason;
        public IStringConfigurationValue RoomName => roomInformationConfiguration.RoomName;
        public IWatchableUnordered<IStreamingServiceConfigurationValue> StreamingServices => streamingServiceConfiguration.StreamingServices;
        public IWatchableUnordered<ISourceConfigurationValue> Sources => sourceConfiguration.Sources;


        public Task<bool> SetRoomName(string newRoomName)
        {
            return roomInformationConfiguration.SetRoomName(newRoomName);
        }

        public Task<bool> SetSourceName(string sourceSystemName, string newSourceName)
        {
            return sourceConfiguration.SetSourceName(sourceSystemName, newSourceName);
        }

        public Task<bool> SetSourceVisibility(string sourceSystemName, bool isSourceVisible)
        {
            return sourceConfiguration.SetSourceVisibility(sourceSystemName, isSourceVisible);
        }

        public Task<bool> SetStreamingServiceEnabled(string serviceId, bool serviceEnabled)
        {
            return streamingServiceConfiguration.SetServiceEnabled(serviceId, serviceEnabled);
        }

        /// <summary>
        /// A missing ConfigApp proxy is reported as a faulted Task rather than a thrown exception,
        /// so callers only see it when awaiting.
        /// </summary>
        public Task ResetToFactoryDefaultSettings()
        {
            return proxyConfigApp != null ? proxyConfigApp.ResetAll() : Task.FromException(new System.InvalidOperationException("Can't facdef a device without the ConfigApp service"));
        }

        public Task AcceptPrivacyPolicy(bool crashReportingEnabled, bool analyticsEnabled)
        {
            // Same pattern as the reset: no privacy proxy yields a faulted Task.
            if (proxyPrivacy == null)
            {
                return Task.FromException(new System.InvalidOperationException("Can't accept privacy policy as the device has no privacy service."));
            }
            
            return proxyPrivacy.AcceptCurrentPolicy(crashReportingEnabled, analyticsEnabled);
        }

        protected override void OnDeviceUpdated(IVolkanoDevice newDevice)
        {
            UpdateSupportsConfiguration(newDevice);

            // The null-conditionals turn a null device into three null proxies, which clears the
            // stored proxies and the helpers' proxies together.
            UpdateProxies(newDevice?.ProxyProduct, newDevice?.ProxyConfigApp, newDevice?.ProxyPrivacy);
        }

        private void UpdateSupportsConfiguration(IVolkanoDevice device)
        {
            var hasDevice = device != null;
            // Guarded by the null check so a missing device gives false instead of a null
            // dereference.
            var isMain = device != null && device.IsMain;
            var supportsConfiguration = hasDevice && device.SupportsConfiguration;
            
            // For example, a main device that does not report support gives false, and so does a
            // supporting device that is not main.
            var newSupportsConfiguration = hasDevice && isMain && supportsConfiguration;

            watchableSupportsConfiguration.Update(newSupportsConfiguration);
            
            UpdateUnsupportedReason(device);
        }

        /// <summary>
        /// Checks run in order and the first match wins, so each device state maps to exactly one
        /// reason.
        /// </summary>
        private void UpdateUnsupportedReason(IVolkanoDevice device)
        {
            if (device == null)
            {
                watchableUnsupportedReason.Update(EUnsupportedConfigurationReason.Unavailable);
                return;
            }
            
            if (device.SupportsConfiguration)
            {
                watchableUnsupportedReason.Update(EUnsupportedConfigurationReason.None);
                return;
            }

            // Fallback is tested before the ConfigApp service, so a fallback device lacking that
            // service still reports IsInFallback.
            if (device.IsFallback)
            {
                watchableUnsupportedReason.Update(EUnsupportedConfigurationReason.IsInFallback);
                return;
            }

            if (device.ProxyConfigApp == null)
            {
                watchableUnsupportedReason.Update(EUnsupportedConfigurationReason.NoConfigAppService);
                return;
            }
            
            // Reached when the device has the ConfigApp service and is not in fallback but still
            // does not report support.
            watchableUnsupportedReason.Update(EUnsupportedConfigurationReason.Unknown);
        }

        private void UpdateProxies(IProxyProduct proxyProduct, IProxyConfigApp proxyConfigApp, IProxyPrivacy proxyPrivacy)
        {
            // Stored before the helpers are updated so reset and privacy calls use the same
            // proxies the helpers now hold.
            this.proxyConfigApp = proxyConfigApp;
            this.proxyPrivacy = proxyPrivacy;
            
            roomInformationConfiguration.UpdateProxy(proxyConfigApp);
            streamingServiceConfiguration.UpdateProxy(proxyConfigApp);
            // The source helper is the only one that also receives the product proxy.
            sourceConfiguration.UpdateProxy(proxyProduct, proxyConfigApp);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The Disposed check keeps a repeated Dispose from disposing the helpers and
                // watchables twice; the base call below still runs every time.
                if (!Disposed)
                {
                    sourceConfiguration.Dispose();
                    roomInformationConfiguration.Dispose();
                    streamingServiceConfiguration.Dispose();
                    watchableSupportsConfiguration.Dispose();
                    watchableUnsupportedReason.Dispose();
                }
            }
            
            base.Dispose(disposing);
        }
    }
}
