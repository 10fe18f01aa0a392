/*
 * Wraps one string configuration value, the room name, under the key "Product.Room". Proxy changes
 * pass through to it, SetRoomName commits through it and returns its task, and disposal disposes
 * it.
 */
using System;
using System.Threading.Tasks;
using teldaBex.DeviceConfiguration.ConfigurationValues;
using CyreTro.Os.App;
using meldaTo;

namespace teldaBex.DeviceConfiguration.Components
{
    /// <summary>
    /// The room name, kept under the device's "Product.Room" setting.
    /// </summary>
    internal class RoomInformationConfiguration : IRoomInformationConfiguration, IDisposable
    {
        internal const string kRoomNameKey = "Product.Room";

        private readonly StringConfigurationValue roomName;

        public RoomInformationConfiguration(IWatchableThread thread, ILog log)
        {
            roomName = new StringConfigurationValue(kRoomNameKey, thread, log);
        }

        public IStringConfigurationValue RoomName => roomName;

        public void UpdateProxy(IProxyConfigApp newProxy) => roomName.UpdateProxy(newProxy);

        /// <summary>
        /// The returned task's result comes from CommitChange on the wrapped value.
        /// </summary>
        public Task<bool> SetRoomName(string newRoomName) => roomName.CommitChange(newRoomName);

        public void Dispose() => roomName.Dispose();
    }
}
