// The Android implementations of the platform services of CyreTro.Xen that Setup hands to the core.
using System;
using System.Runtime.InteropServices;

namespace CyreTro.Xen
{
    internal class SystemInfo : ISystemExtendedInfo
    {
        // The core reads the platform and the OS version; the device name and versions are not read.
        public SystemInfo(EPlatform aPlatform, string aOSVersionString, string aDeviceLocalized, string aSoftwareVersion, Version aDeviceSoftware)
        {
            Platform = aPlatform;
            OSVersionString = aOSVersionString;
        }

        public EPlatform Platform { get; }
        public string OSVersionString { get; }
        public string XamarinVersionString => RuntimeInformation.FrameworkDescription;
    }

    internal class NetworkInfo : INetworkInfo
    {
    }

    internal class ExceptionFormatter : IExceptionFormatter
    {
    }

    internal class CryptographyUtilities : ICryptographyUtilities
    {
    }

    internal class FrameworkRuntime : IFrameworkRuntime
    {
    }

    internal class HttpUtility : IHttpUtility
    {
    }
}
