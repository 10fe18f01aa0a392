/*
 * Redux middleware that turns house actions into calls on the rooms manager before, or instead of,
 * letting them reach the reducers. Both standby actions end in the manager and never call next.
 * The current-room, DS log and discovery-state actions run their side effect and then continue
 * down the chain. A subnet or IP change first dispatches HouseSetSearching(true).
 */
using System;
using bravarex.Core.Settings.TorneLio.Store;
using Redux;

namespace bravarex.Core.House.Store;

internal class HouseMiddleware
{
    /// <summary>
    /// Store getter used by the private handlers, which are not given the store passed to Dispatch.
    /// </summary>
    private readonly Func<IStore<AppState>> storeFn;
    private readonly IRoomsManager roomsManager;
    private readonly string ticketEndpoint;

    public HouseMiddleware(IRoomsManager roomsManager, string ticketEndpoint, Func<IStore<AppState>> storeFn)
    {
        this.storeFn = storeFn;
        this.roomsManager = roomsManager;
        this.ticketEndpoint = ticketEndpoint;
    }

    public Func<Dispatcher, Dispatcher> Dispatch(IStore<AppState> store)
    {
        return next => action =>
        {
            switch (action)
            {
                // Returning here skips next, so later middleware and reducers never receive either
                // standby action.
                case HouseSetStandby houseSetStandby:
                    HouseSetStandby(houseSetStandby);
                    return action;
                case HouseSetRoomStandby roomSetStandby:
                    HouseSetRoomStandby(roomSetStandby);
                    return action;
                case HouseSetCurrentRoom roomSetRoom:
                    // The state is read before next runs, so CurrentRoom still holds the room
                    // being left.
                    HouseSetCurrentRoom(roomSetRoom, store.GetState().House.CurrentRoom);
                    break;
                case TorneLioAttachDsLog torneLioAttachDsLog:
                    TorneLioAttachDsLog(torneLioAttachDsLog);
                    break;
                case SetDiscoveryState setDiscoveryState:
                    SetDiscoveryState(setDiscoveryState);
                    break;
            }

            if (action is Settings.Store.SetCurrentSubnet or Settings.Store.SetCurrentIP)
                store.Dispatch(new HouseSetSearching(isSearching: true));

            return next(action);
        };
    }

    private void SetDiscoveryState(SetDiscoveryState action)
    {
        // Example: if CurrentRoom is "uuid-A" and discovery reports Udn "uuid-A" for RoomId
        // "room-1", the current room becomes "room-1". That nested dispatch runs through this
        // middleware before the SetDiscoveryState action itself continues.
        var currentSelectedUdn = storeFn().GetState().House.CurrentRoom;
        //if whatever we are currently discovering is the same as what we are supposed to be showing, use that
        if (currentSelectedUdn == action.Udn && currentSelectedUdn != action.RoomId)
            storeFn().Dispatch(new HouseSetCurrentRoom(action.RoomId));
    }

    private void HouseSetStandby(HouseSetStandby action)
    {
        roomsManager.SetStandby(action.Value);
    }

    private void HouseSetRoomStandby(HouseSetRoomStandby action)
    {
        roomsManager.SetStandby(action.RoomId, action.Value);
    }

    private void HouseSetCurrentRoom(HouseSetCurrentRoom action, string? oldRoom)
    {
        roomsManager.SetCurrentRoom(action.RoomId, oldRoom!);
    }

    private void TorneLioAttachDsLog(TorneLioAttachDsLog action)
    {
        roomsManager.AttachDsLog(action.Result, ticketEndpoint);
    }
}
