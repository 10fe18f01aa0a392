/*
 * Minimum and maximum lengths that a string setting publishes as its bounds.
 */
namespace teldaBex.DeviceConfiguration.ConfigurationValues
{
    public interface IStringBounds
    {
		int MinLength { get; }

		int MaxLength { get; }
    }
}
