/*
 * Public view of a configurable device: an IProduct extended with watchable support status and a
 * reason, its room name, sources and streaming services, and asynchronous operations that change
 * them. In EUnsupportedConfigurationReason, None is the first member and so the default value of
 * the enum. The setters return Task<bool> for success; reset and privacy acceptance return a plain
 * Task with no result.
 */
using System.Threading.Tasks;
using teldaBex.Common;
using teldaBex.DeviceConfiguration.ConfigurationValues;
using CyreTro.Os.App;

namespace teldaBex.DeviceConfiguration
{
    public enum EUnsupportedConfigurationReason
    {
        None,
        Unavailable,
        IsInFallback,
        NoConfigAppService,
        Unknown
    }
        
    public interface IConfigurableDevice : IProduct
    {   
        IWatchable<bool> SupportsConfiguration { get; }
        IWatchable<EUnsupportedConfigurationReason> UnsupportedReason { get; }

        IStringConfigurationValue RoomName { get; }
        IWatchableUnordered<ISourceConfigurationValue> Sources { get; }
        IWatchableUnordered<IStreamingServiceConfigurationValue> StreamingServices { get; }

        Task<bool> SetRoomName(string newRoomName);
        Task<bool> SetSourceName(string sourceSystemName, string newSourceName);
        /// <summary>
        /// Takes a bool, while ISourceConfigurationValue.Visibility holds an int chosen from its
        /// allowed-values map.
        /// </summary>
        Task<bool> SetSourceVisibility(string sourceSystemName, bool sourceIsVisible);
        Task<bool> SetStreamingServiceEnabled(string serviceId, bool isServiceEnabled);

        Task ResetToFactoryDefaultSettings();

        Task AcceptPrivacyPolicy(bool crashReportingEnabled, bool analyticsEnabled); 
    }
}
