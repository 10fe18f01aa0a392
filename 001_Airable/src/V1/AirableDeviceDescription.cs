/*
 * Immutable description of the device; AirableHttpClientContextV1 uses it to build the User-Agent
 * header and to sign token requests, and values are stored exactly as given, with no checks.
 */
using System.Collections.Generic;

namespace Airable.V1
{
    public class AirableDeviceDescription
    {
        public AirableDeviceDescription(string deviceId, string deviceName, string deviceSoftwareVersion, IEnumerable<string> locale)
        {
            DeviceId = deviceId;
            DeviceName = deviceName;
            DeviceSoftwareVersion = deviceSoftwareVersion;
            Locale = locale;
        }

        public string DeviceId { get; }
        public string DeviceName { get; }
        public string DeviceSoftwareVersion { get; }
        public IEnumerable<string> Locale { get; }
    }
}
