/*
 * Holds a room's volume picture: whether master and room volume exist, their levels and mute
 * flags, a volume limit, grouping and standby. All setters are private, so values are fixed at
 * construction. The default has no volume capability, all levels at 0 and standby eError.
 */
using CyreTro.Os.App;

namespace bravarex.Core.SelectedRoom.Store
{
    public class SelectedRoomVolumeState
    {
        public SelectedRoomVolumeState()
        {
            HasMasterVolume = false;
            MasterVolume = 0;
            MasterMute = false;
            Mute = false;
            HasVolume = false;
            Volume = 0;
            VolumeLimit = 0;
            GroupingState = new RoomGroupingState();
            Standby = EStandby.eError;
        }

        /// <summary>
        /// The three bools masterMute, mute and hasVolume sit in a row, as do the uints volume and
        /// volumeLimit. Positional arguments swapped among them still compile, so named arguments
        /// are the safer call form.
        /// </summary>
        public SelectedRoomVolumeState(bool hasMasterVolume,
                                       uint masterVolume,
                                       bool masterMute,
                                       bool mute,
                                       bool hasVolume,
                                       uint volume,
                                       uint volumeLimit,
                                       RoomGroupingState groupingState,
                                       EStandby standby)
        {
            HasMasterVolume = hasMasterVolume;
            MasterVolume = masterVolume;
            MasterMute = masterMute;
            Mute = mute;
            HasVolume = hasVolume;
            Volume = volume;
            // Nothing here checks Volume against VolumeLimit or requires a level to be 0 when its
            // Has flag is false.
            VolumeLimit = volumeLimit;
            GroupingState = groupingState;
            Standby = standby;
        }

        public bool HasMasterVolume { get; private set; }
        public bool MasterMute { get; private set; }
        public uint MasterVolume { get; private set; }
        public bool HasVolume { get; private set; }
        public bool Mute { get; private set; }
        public uint Volume { get; private set; }
        public uint VolumeLimit { get; private set; }
        public RoomGroupingState GroupingState { get; private set; }
        public EStandby Standby {get; private set;}
    }
}
