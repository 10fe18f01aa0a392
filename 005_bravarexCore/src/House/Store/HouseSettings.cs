/*
 * Persists the selected room id and its RoomState in an ISettings store under two fixed keys, and
 * rebuilds a minimal startup HouseState from them. ToState puts only the selected room in the
 * cache and lists it as unavailable, with no available rooms, searching off, empty navigation and
 * no listeners.
 */
using System;
namespace bravarex.Core.House.Store
{
    internal class HouseSettings : IHouseSettings, bravarex.Core.Settings.Application.IFallbackSettings<HouseState>
    {
        const string kSelectedRoom = "SelectedRoom";
        const string kSelectedRoomState = "SelectedRoomState";

        readonly evtaFen.ISettings settings;

        public HouseSettings(evtaFen.ISettings settings)
        {
            this.settings = settings;
        }

        public string SelectedRoom
        {
            // Returns null when nothing has been stored under the key.
            get { return this.settings.GetValueOrDefault<string>(kSelectedRoom, null); }
            set { this.settings.AddOrUpdateValue(kSelectedRoom, value); }
        }

        public RoomState SelectedRoomState
        {
            get { return this.settings.GetValueOrDefault<RoomState>(kSelectedRoomState, null); }
            set { this.settings.AddOrUpdateValue<RoomState>(kSelectedRoomState, value); }
        }

        public HouseState ToState()
        {
            bool hasSelectedRoom = this.SelectedRoom != null;
            RoomState selectedRoomState = null;
            if (hasSelectedRoom)
            {
                // We should have a selected room state object present
                if ((selectedRoomState = this.SelectedRoomState) == null)
                    selectedRoomState = new RoomState(
                        this.SelectedRoom,
                        String.Empty,
                        String.Empty,
                        String.Empty,
                        String.Empty,
                        new Dictionary<string, ERoomDiscoveryState>(),
                        false,
                        new bravarex.Core.SelectedRoom.Store.RoomGroupingState(),
                        String.Empty,
                        global::CyreTro.Os.InfoMetatext.Empty,
                        new global::CyreTro.Os.App.MediaMetadata(),
                        global::CyreTro.Os.App.EStandby.eStandbyOff,
                        "Unknown");
            }

            // With no stored id, the cache and both room lists are empty and CurrentRoom is null.
            var cache = this.SelectedRoom != null
                ? new Dictionary<string, RoomState>
                {
                    { this.SelectedRoom, selectedRoomState }
                }
                : new Dictionary<string, RoomState>();

            // The restored room starts in RoomsUnavailable, not RoomsAvailable.
            var rooms = this.SelectedRoom == null ? new string[] { }
                : new string[] { this.SelectedRoom };

            var state = new HouseState(
                cache,
                new string[] { },
                rooms,
                this.SelectedRoom,
                false,
                bravarex.Core.Navigation.Store.ComponentNavigationState.Empty,
                new Dictionary<string, IReadOnlyCollection<ListeningRoomState>>());
            return state;
        }
    }
}
