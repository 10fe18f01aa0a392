/*
 * Aggregates everything known about the selected room into one object. It combines identity,
 * standby and per-listener volume states keyed by string with the source, transport, playing,
 * volume and grouping sub-states. The default constructor fills every member with an empty string,
 * an empty dictionary or a default sub-state. Code can therefore read nested members before any
 * room is selected.
 */
using System.Collections.Generic;
using CyreTro.Os.App;

namespace bravarex.Core.SelectedRoom.Store
{
    public class SelectedRoomState
    {
        public SelectedRoomState()
        {
            Id = string.Empty;
            Name = string.Empty;
            // The default room reports standby eOn, while a default SelectedRoomVolumeState
            // reports eError, so the two disagree until real state arrives.
            Standby = EStandby.eOn;
            Listeners = new Dictionary<string, SelectedRoomVolumeState>();
            SourceState = new SelectedRoomSourceState();
            TransportState = new SelectedRoomPlayingTransportState();
            PlayingState = new SelectedRoomPlayingState();
            VolumeState = new SelectedRoomVolumeState();
            RoomGroupingState = new RoomGroupingState();
        }

        /// <summary>
        /// Every argument is stored as given. Nothing is null-checked, and the listeners dictionary
        /// is kept by reference.
        /// </summary>
        public SelectedRoomState(string id,
                                 string name,
                                 EStandby standby,
                                 IReadOnlyDictionary<string, SelectedRoomVolumeState> listeners,
                                 SelectedRoomSourceState sourceState,
                                 SelectedRoomPlayingState playingState,
                                 SelectedRoomPlayingTransportState transportState,
                                 SelectedRoomVolumeState volumeState,
                                 RoomGroupingState roomGroupingState)
        {
            Id = id;
            Name = name;
            Standby = standby;
            Listeners = listeners;
            SourceState = sourceState;
            TransportState = transportState;
            PlayingState = playingState;
            VolumeState = volumeState;
            RoomGroupingState = roomGroupingState;
        }

        public SelectedRoomSourceState SourceState { get; }
        public string Id { get; }
        public string Name { get; }
        public EStandby Standby { get; }
        public IReadOnlyDictionary<string, SelectedRoomVolumeState> Listeners { get; }
        public SelectedRoomPlayingState PlayingState { get; }
        public SelectedRoomPlayingTransportState TransportState { get; }
        public SelectedRoomVolumeState VolumeState { get; }
        public RoomGroupingState RoomGroupingState { get; }
    }
}
