/*
 * String setting that also publishes watchable length bounds next to its value.
 */
using CyreTro.Os.App;

namespace teldaBex.DeviceConfiguration.ConfigurationValues
{
    public interface IStringConfigurationValue : IConfigurationValue<string>
    {
        IWatchable<IStringBounds> LengthBounds { get; }
    }
}
