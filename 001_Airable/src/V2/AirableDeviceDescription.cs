// The device identity of the V2 API; AppVersion, DeviceOS and DeviceOSVersion make up the signed User-Agent.
namespace Airable.V2
{
    public class AirableDeviceDescription
    {
        public AirableDeviceDescription(string deviceId, string deviceOS, string deviceOSVersion, string deviceDetails, string appVersion)
        {
            DeviceId = deviceId;
            DeviceOS = deviceOS;
            DeviceOSVersion = deviceOSVersion;
            DeviceDetails = deviceDetails;
            AppVersion = appVersion;
        }

        public string DeviceId { get; }
        public string DeviceOS { get; }
        public string DeviceOSVersion { get; }
        public string DeviceDetails { get; }
        public string AppVersion { get; }
    }
}
