/*
 * Mirrors a room's master volume into the store with master-specific SelectedRoom actions.
 * Has-volume, mute and volume are dispatched; standby, limit and zone-receiver updates are
 * dropped. On disposal it first reports that the master volume is gone, so the store does not keep
 * a master volume state that no watcher updates any more.
 */
using CyreTro.Os.App;
using Redux;

namespace bravarex.Core.House.Watchers
{
    /// <summary>
    /// Master volume watcher in the listeners pages
    /// </summary>
    internal class MasterRoomVolumeWatcher : RoomVolumeWatcherBase
    {
        public MasterRoomVolumeWatcher(
            IVolumeController volumeController,
            IStore<AppState> store,
            bool asyncDispatch = true) : base(
                volumeController,
                store,
                asyncDispatch)
        {
        }

        public override void OnHasVolumeUpdated(bool hasVolume)
        {
            Dispatch(new SelectedRoom.Store.SelectedRoomHasMasterVolume(
                RoomId,
                hasVolume));
        }

        public override void OnMuteUpdated(bool mute)
        {
            Dispatch(new SelectedRoom.Store.SelectedRoomMasterMute(
                    RoomId,
                    mute));
        }

        public override void OnVolumeUpdated(uint volume)
        {
            Dispatch(new SelectedRoom.Store.SelectedRoomMasterVolume(
                    RoomId,
                    volume));
        }

        public override void OnStandbyUpdated(EStandby standby)
        {
        }

        public override void OnVolumeLimitUpdated(uint volumeLimit)
        {
        }

        public override void OnZoneReceiverUpdated(IStandardRoom room)
        {
        }

        /// <summary>
        /// The has-no-master-volume action is sent before base.Dispose, whatever the value of
        /// isDisposing, so it goes out while the watcher still holds its subscriptions.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            Dispatch(new SelectedRoom.Store.SelectedRoomHasMasterVolume(
                RoomId,
                hasMasterVolume: false));

            base.Dispose(isDisposing);
        }
    }
}
