/*
 * Publishes a listener room's volume, mute, limit, standby and grouping details to the store
 * through listener-specific SelectedRoom actions, driven by the hooks of the base watcher. Callers
 * may turn asynchronous dispatch off, in which case the base sends each action straight to the
 * store. Grouping details are rebuilt in full from the room whenever its zone receiver emits, and
 * sent as one RoomGroupingState.
 */
using CyreTro.Os.App;
using CyreTro.Os.App.Support.Extensions;
using Redux;
using System.Linq;

namespace bravarex.Core.House.Watchers
{
    /// <summary>
    /// Volume watcher in the listeners pages
    /// </summary>
    internal class ListenerRoomVolumeWatcher : RoomVolumeWatcherBase
    {
        public ListenerRoomVolumeWatcher(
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
            Dispatch(new SelectedRoom.Store.SelectedRoomListenerHasVolume(
                RoomId,
                hasVolume));
        }

        public override void OnMuteUpdated(bool mute)
        {
            Dispatch(new SelectedRoom.Store.SelectedRoomListenerMute(
                    RoomId,
                    mute));
        }

        public override void OnVolumeUpdated(uint volume)
        {
            Dispatch(new SelectedRoom.Store.SelectedRoomListenerVolume(
                    RoomId,
                    volume));
        }

        public override void OnVolumeLimitUpdated(uint volumeLimit)
        {
            Dispatch(new SelectedRoom.Store.SelectedRoomListenerVolumeLimit(
                RoomId,
                volumeLimit));
        }

        public override void OnStandbyUpdated(EStandby standby)
        {
            Dispatch(new SelectedRoom.Store.SelectedRoomListenerStandby(
                        RoomId,
                        standby));
        }

        /// <summary>
        /// Reached only while the controller has volume and a room. Each flag is read fresh from
        /// the room passed in, not from the emitted receiver, so the action reflects the room's
        /// current state.
        /// </summary>
        public override void OnZoneReceiverUpdated(IStandardRoom room)
        {
            var roomId = RoomId;
            var isStream = room.IsStream();
            var isStreamInGroup = room.IsGroupedStream();
            var isSenderGroupedStream = room.ZoneReceiver.Value.ZoneSender?.Room?.IsGroupedStream();
            // A null sender or sender room makes isSenderGroupedStream null, which is not equal to
            // true. So the zone counts as static only when the sender's room is a grouped stream
            // and this receiver is static.
            var isStaticZone = isSenderGroupedStream == true && room.ZoneReceiver.Value.IsStatic;
            var isGroupMaster = room.IsGroupMaster();
            // Counts listeners of this room's own zone sender, not of the sender it receives from.
            var numberOfListeners = (uint)System.Math.Max(0, room.ZoneSender.Value.Listeners.Values.Count());
            // Null when there is no sender or sender room.
            var senderRoomId = room.ZoneReceiver.Value.ZoneSender?.Room?.Id;
            var isStaticZoneReceiver = room.IsStaticZone();

            Dispatch(new SelectedRoom.Store.SelectedRoomListenerGroupingInfo(
                roomId,
                new SelectedRoom.Store.RoomGroupingState(
                    isStream,
                    isStreamInGroup,
                    isStaticZone,
                    isGroupMaster,
                    numberOfListeners,
                    senderRoomId,
                    isStaticZoneReceiver)));
        }
    }
}
