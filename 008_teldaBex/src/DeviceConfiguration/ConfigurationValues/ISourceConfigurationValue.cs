/*
 * Settings for one source: fixed type and system-name strings, an editable name and an enum
 * visibility setting.
 */
namespace teldaBex.DeviceConfiguration.ConfigurationValues
{
    public interface ISourceConfigurationValue
    {
        string SourceType { get; }
        string SourceSystemName { get; }

        IStringConfigurationValue Name { get; }
        IEnumConfigurationValue Visibility { get; }
    }
}
