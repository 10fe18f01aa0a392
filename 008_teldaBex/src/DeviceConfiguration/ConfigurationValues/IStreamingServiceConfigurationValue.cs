/*
 * Settings for one streaming service: its fixed id and an enum visibility setting.
 */
namespace teldaBex.DeviceConfiguration.ConfigurationValues
{
    public interface IStreamingServiceConfigurationValue
    {
        string ServiceId { get; }

        IEnumConfigurationValue Visibility { get; }
    }
}
