/*
 * Shared string constants; const values are copied into callers at compile time, so changing one
 * means rebuilding its users.
 */
namespace bravarex.Core.Configuration.DeviceConfiguration
{
    public static class ConfigurationRoutes
    {
        public const string kDeviceUdn = "device-udn";
        public const string kRoomConfiguration = "room-configuration";
        public const string kSourceConfigurationRoute = "source-configuration";
    }
}
