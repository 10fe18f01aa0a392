/*
 * Internal room-name component of a device: it exposes the name setting, accepts a replacement
 * config proxy, and sets a new name asynchronously, with the outcome reported as a bool.
 */
using System.Threading.Tasks;
using teldaBex.DeviceConfiguration.ConfigurationValues;
using CyreTro.Os.App;

namespace teldaBex.DeviceConfiguration.Components
{
    internal interface IRoomInformationConfiguration
    {
        IStringConfigurationValue RoomName { get; }

        void UpdateProxy(IProxyConfigApp newProxy);
        Task<bool> SetRoomName(string newRoomName);
    }
}
