/*
 * Internal streaming-service component: an unordered watchable collection of service settings, a
 * config proxy swap, and an asynchronous enable toggle chosen by service id.
 */
using System.Threading.Tasks;
using teldaBex.DeviceConfiguration.ConfigurationValues;
using CyreTro.Os.App;

namespace teldaBex.DeviceConfiguration.Components
{
    internal interface IStreamingServiceConfiguration
    {
        IWatchableUnordered<IStreamingServiceConfigurationValue>  StreamingServices { get; }

        void UpdateProxy(IProxyConfigApp newProxy);
        Task<bool> SetServiceEnabled(string serviceId, bool isEnabled);
    }
}
