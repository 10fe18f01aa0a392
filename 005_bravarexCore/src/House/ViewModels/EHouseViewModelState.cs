/*
 * Byte-backed; WaitingForRoom is zero, so an unset state reads as waiting.
 */
namespace bravarex.Core.House.ViewModels
{
    public enum EHouseViewModelState : byte
    {
        WaitingForRoom, 
        NoRoomsFound,
        SystemNotFound,
        CurrentRoomAvailable
    }
}
