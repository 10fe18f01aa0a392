/*
 * Turns a configurable device's watchable values into callbacks on a change delegate: support
 * status together with its unsupported reason, availability, and product details. The constructor
 * opens three subscriptions, one for each group, and each passes new values on to the delegate.
 * Dispose ends all three. Product details arrive as one object and are passed on split into eight
 * strings.
 */
using teldaBex.Common;
using teldaBex.DeviceConfiguration;
using teldaBex.DeviceConfiguration.ConfigurationValues;
using CyreTro.Os.App;
using System;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using teldaBex;

namespace bravarex.Core.Configuration.DeviceConfiguration.Watchers
{
    internal class ConfigurableDeviceWatcher : IDisposable
    {
        /// <summary>
        /// Receives every change this watcher reports. The constructor asserts that it is not null,
        /// but the device itself is used without a check.
        /// </summary>
        internal interface IChangeDelegate
        {
            void OnDeviceAvailabilityChanged(bool isAvailable);
            void OnDeviceSupportsConfigurationChanged(bool configurationSupported, EUnsupportedConfigurationReason unsupportedReason);
            void OnDeviceDetailsChanged(string udn, string room, string productId, string name, string model, string productImage, string productHiresImage, string softwareVersion);
        }

        private readonly IDisposable productInformationWatcher;
        private readonly IDisposable availabilityWatcher;
        private readonly IDisposable supportsConfigurationWatcher;

        public ConfigurableDeviceWatcher(IConfigurableDevice device, IChangeDelegate changeDelegate)
        {
            Do.Assert(changeDelegate != null, "ChangeDelegate can't be null");

            supportsConfigurationWatcher = CreateConfigurationWatcher(device, changeDelegate);
            availabilityWatcher = CreateAvailabilityWatcher(device, changeDelegate);
            productInformationWatcher = CreateProductInformationWatcher(device, changeDelegate);
        }

        private static IDisposable CreateConfigurationWatcher(IConfigurableDevice device, IChangeDelegate changeDelegate)
        {
            var supportsConfig = device.SupportsConfiguration.ToObservable($"{nameof(CreateConfigurationWatcher)}");
            var unsupportedReason = device.UnsupportedReason.ToObservable($"{nameof(CreateConfigurationWatcher)}");

            // CombineLatest emits nothing until both the support flag and the reason have produced
            // a value, then emits the pair again whenever either one changes, so the delegate
            // always gets the latest flag with the latest reason; e.g. a flag change from true to
            // false with the reason unchanged still sends that unchanged reason.
            return supportsConfig.CombineLatest(unsupportedReason, (supports, reason) => new
            {
                SupportsConfiguration = supports,
                UnsupportedReason = reason
            }).Subscribe(result => changeDelegate.OnDeviceSupportsConfigurationChanged(result.SupportsConfiguration, result.UnsupportedReason));
        }


        private static IDisposable CreateAvailabilityWatcher(IConfigurableDevice device, IChangeDelegate changeDelegate)
        {
            return device.IsDeviceAvailable.CreateWatcher(changeDelegate.OnDeviceAvailabilityChanged);
        }

        private static IDisposable CreateProductInformationWatcher(IConfigurableDevice device, IChangeDelegate changeDelegate)
        {
            return device.ProductInformation.CreateWatcher((newInfos) =>
            {
                changeDelegate.OnDeviceDetailsChanged(newInfos.Udn, newInfos.Room, newInfos.ProductId, newInfos.Name, newInfos.Model, newInfos.ProductImage, newInfos.ProductHiresImage, newInfos.SoftwareVersion);
            });
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Subscriptions are released in the reverse order of their creation; with disposing false
        /// nothing is touched.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                productInformationWatcher.Dispose();
                availabilityWatcher.Dispose();
                supportsConfigurationWatcher.Dispose();
            }
        }
    }
}
