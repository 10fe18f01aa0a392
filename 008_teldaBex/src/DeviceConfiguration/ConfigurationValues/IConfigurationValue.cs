/*
 * Read side of one device setting: its key, its watchable current value and a watchable reboot
 * flag.
 */
using CyreTro.Os.App;

namespace teldaBex.DeviceConfiguration.ConfigurationValues
{
    public interface IConfigurationValue<T>
    {
        string SettingKey { get; }

        IWatchable<T> CurrentValue { get; }
        IWatchable<bool> RequiresReboot { get; }
    }
}
