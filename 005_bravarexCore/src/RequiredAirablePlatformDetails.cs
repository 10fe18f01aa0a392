/*
 * Plain holder of three settable strings: device OS, OS version and device details.
 */
namespace bravarex.Core;

public class RequiredAirablePlatformDetails
{
	public string DeviceOS { get; set; }

	public string DeviceOSVersion { get; set; }

	public string DeviceDetails { get; set; }
}
