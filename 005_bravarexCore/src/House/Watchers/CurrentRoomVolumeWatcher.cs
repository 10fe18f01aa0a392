/*
 * Forwards the volume state of the room page's volume controller into the store as SelectedRoom
 * actions, each carrying RoomId. The base class decides when each hook fires, and this class maps
 * has-volume, mute, volume and limit to their actions. Standby and zone-receiver changes are
 * ignored here. It always asks the base for queued dispatch.
 */
using CyreTro.Os.App;
using Redux;

namespace bravarex.Core.House.Watchers
{
    /// <summary>
    /// Volume watcher in the main room page
    /// </summary>
    internal class CurrentRoomVolumeWatcher : RoomVolumeWatcherBase
    {
        /// <summary>
        /// No dispatch-mode parameter is offered, so true is always passed.
        /// </summary>
        public CurrentRoomVolumeWatcher(
            IVolumeController volumeController,
            IStore<AppState> store) : base(
                volumeController,
                store,
                true)
        {
        }

        /// <summary>
        /// Runs on every HasVolume change before the detail watchers are rebuilt, so the store also
        /// hears when volume is lost.
        /// </summary>
        public override void OnHasVolumeUpdated(bool hasVolume)
        {
            Dispatch(new SelectedRoom.Store.SelectedRoomHasVolume(
                RoomId,
                hasVolume));
        }

        public override void OnMuteUpdated(bool mute)
        {
            Dispatch(new SelectedRoom.Store.SelectedRoomMute(
                    RoomId,
                    mute));
        }

        public override void OnVolumeUpdated(uint volume)
        {
            Dispatch(new SelectedRoom.Store.SelectedRoomVolume(
                    RoomId,
                    volume));
        }

        public override void OnVolumeLimitUpdated(uint volumeLimit)
        {
            Dispatch(new SelectedRoom.Store.SelectedRoomVolumeLimit(
                RoomId,
                volumeLimit));
        }

        public override void OnStandbyUpdated(EStandby standby)
        {
        }

        public override void OnZoneReceiverUpdated(IStandardRoom room)
        {
        }
    }
}
