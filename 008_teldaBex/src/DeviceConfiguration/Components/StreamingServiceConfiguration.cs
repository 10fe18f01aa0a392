/*
 * Builds one enabled setting per supported service id and publishes them as a fixed watchable
 * collection. UpdateProxy hands the same proxy to every setting. SetServiceEnabled looks the id up
 * and commits 1 or 0 to that setting. Dispose tears down the collection first and then each
 * setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using teldaBex.DeviceConfiguration.ConfigurationValues;
using CyreTro.Os.App;
using meldaTo;

namespace teldaBex.DeviceConfiguration.Components
{
    /// <summary>
    /// One on/off switch per supported service id, kept under the device's "&lt;id&gt;.Enabled" setting
    /// (0 off, 1 on).
    /// </summary>
    internal class StreamingServiceConfiguration : IStreamingServiceConfiguration, IDisposable
    {
        private readonly Dictionary<string, StreamingServiceConfigurationValue> services;
        private readonly WatchableUnordered<IStreamingServiceConfigurationValue> watchableStreamingServices;

        public StreamingServiceConfiguration(ILog log, IWatchableThread thread, IEnumerable<string> supportedStreamingServiceIds)
        {
            // ToDictionary throws ArgumentException on a duplicate id and on a null id, so the
            // supported ids must be distinct and non-null.
            services = supportedStreamingServiceIds.ToDictionary(id => id, id => new StreamingServiceConfigurationValue(id, thread, log));
            watchableStreamingServices = new WatchableUnordered<IStreamingServiceConfigurationValue>(thread);
            // The collection is filled only here, so the set of services is fixed for the life of
            // this object.
            foreach (var service in services.Values)
            {
                watchableStreamingServices.Add(service);
            }
        }

        public IWatchableUnordered<IStreamingServiceConfigurationValue> StreamingServices => watchableStreamingServices;

        public void UpdateProxy(IProxyConfigApp newProxy)
        {
            foreach (var service in services.Values)
            {
                // A null proxy is passed through unchanged to every setting.
                service.Enabled.UpdateProxy(newProxy);
            }
        }

        /// <summary>
        /// False for a service id that is not supported.
        /// </summary>
        public Task<bool> SetServiceEnabled(string serviceId, bool isEnabled)
        {
            // The bool becomes the setting's numeric form: true commits 1 and false commits 0. An
            // unknown id returns an already completed false and touches no setting.
            return services.TryGetValue(serviceId, out var service) ? service.Enabled.CommitChange(isEnabled ? 1 : 0) : Task.FromResult(false);
        }

        public void Dispose()
        {
            // The collection is disposed before the settings it holds.
            watchableStreamingServices.Dispose();
            foreach (var service in services.Values)
            {
                service.Enabled.Dispose();
            }
        }
    }

    internal class StreamingServiceConfigurationValue : IStreamingServiceConfigurationValue
    {
        public StreamingServiceConfigurationValue(string serviceId, IWatchableThread thread, ILog log)
        {
            ServiceId = serviceId;
            // The key is the service id with ".Enabled" appended; for example, id "x" gives
            // "x.Enabled".
            Enabled = new EnumConfigurationValue(serviceId + ".Enabled", thread, log);
        }

        public string ServiceId { get; }
        public EnumConfigurationValue Enabled { get; }
        /// <summary>
        /// Returns the same object as Enabled, so visibility and enablement read and write one
        /// setting.
        /// </summary>
        public IEnumConfigurationValue Visibility => Enabled;
    }
}
