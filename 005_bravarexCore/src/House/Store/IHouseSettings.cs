/*
 * Fallback settings over HouseState, with a settable selected room id and a settable RoomState for
 * it.
 */
using bravarex.Core.Settings.Application;

namespace bravarex.Core.House.Store
{
    public interface IHouseSettings : IFallbackSettings<HouseState>
    {
        string SelectedRoom { get; set; }
    
        RoomState SelectedRoomState { get; set; }
    }
}
