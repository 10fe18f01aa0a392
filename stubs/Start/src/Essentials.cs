// The host's part for Microsoft.Maui.Essentials: on a phone its platform build reads the device; its plain net10.0 build
// throws. So the start sets the stand-in device's values as DeviceInfo.Current and Connectivity.Current, through the
// SetCurrent Maui keeps for its own tests (internal: the package has no public way to set them).
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;

namespace Start
{
    internal static class Essentials
    {
        public static void Install()
        {
            Set(typeof(DeviceInfo), new Device());
            Set(typeof(Connectivity), new Network());
        }

        private static void Set(Type aEssential, object aCurrent)
            => aEssential.GetMethod("SetCurrent", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new[] { aCurrent });

        // An emulated phone running the stand-in's Android release.
        private sealed class Device : IDeviceInfo
        {
            public string Model => "sdk_gphone64_x86_64";
            public string Manufacturer => "Google";
            public string Name => "Start";
            public string VersionString => Android.OS.Build.VERSION.Release;
            public Version Version => Version.Parse(VersionString + ".0");
            public DevicePlatform Platform => DevicePlatform.Android;
            public DeviceIdiom Idiom => DeviceIdiom.Phone;
            public DeviceType DeviceType => DeviceType.Virtual;
        }

        // On Wi-Fi with internet access; the network does not change during the run.
        private sealed class Network : IConnectivity
        {
            public NetworkAccess NetworkAccess => NetworkAccess.Internet;
            public IEnumerable<ConnectionProfile> ConnectionProfiles => new[] { ConnectionProfile.WiFi };
            public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged { add { } remove { } }
        }
    }
}
