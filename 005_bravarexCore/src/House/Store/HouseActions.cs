/*
 * Defines the action messages dispatched to the Redux store for house and room state. Each one is
 * an immutable carrier: it stores its constructor arguments in get-only properties and does no
 * work of its own. Reducers and middleware pick the actions out by type. HouseMiddleware
 * intercepts the standby, current-room and discovery-state actions and itself dispatches
 * HouseSetSearching, while the rest reach the store unchanged.
 */
using System.Collections.Generic;
using CyreTro.Os.App;
using Redux;

namespace bravarex.Core.House.Store;

/// <summary>
/// Standby request for the whole house; the middleware hands it to the rooms manager and does not
/// forward it to the reducers.
/// </summary>
internal class HouseSetStandby : IAction
{
    public HouseSetStandby(bool value)
    {
        Value = value;
    }

    public bool Value { get; }
}

/// <summary>
/// Standby request for a single room, keyed by RoomId; like HouseSetStandby, it stops at the
/// middleware.
/// </summary>
internal class HouseSetRoomStandby : IAction
{
    public HouseSetRoomStandby(string roomId, bool value)
    {
        RoomId = roomId;
        Value = value;
    }

    public bool Value { get; }
    public string RoomId { get; }
}

internal class HouseSetCurrentRoom : IAction
{
    public HouseSetCurrentRoom(string roomId)
    {
        RoomId = roomId;
    }

    public string RoomId { get; }
}

internal class RoomAddToCache : IAction
{
    /// <summary>
    /// The UDN dictionary is stored as the same reference the caller passed, so any later change
    /// the caller makes to it shows through this action.
    /// </summary>
    public RoomAddToCache(string roomId, string name, string location, string productImage, string productHiresImage, Dictionary<string, ERoomDiscoveryState> udn,
        string modelName)
    {
        RoomId = roomId;
        Name = name;
        Location = location;
        Udn = udn;
        ProductImage = productImage;
        ProductHiresImage = productHiresImage;
        ModelName = modelName;
    }

    public string RoomId { get; }
    public string Name { get; }
    public string Location { get; }
    public string ProductImage { get; }
    public string ProductHiresImage { get; }
    public Dictionary<string, ERoomDiscoveryState> Udn { get; }
    public string ModelName { get; }
}

/// <summary>
/// A struct rather than a class, so it is boxed when dispatched as an IAction; its RoomId is fixed
/// once built.
/// </summary>
internal struct RoomRemoveFromCache : IAction
{
    public RoomRemoveFromCache(string roomId)
    {
        RoomId = roomId;
    }

    public string RoomId { get; }
}

internal class RoomAdd : IAction
{
    /// <summary>
    /// Udn keeps the given sequence rather than copying it to a list, so a lazy query is enumerated
    /// again each time it is read.
    /// </summary>
    public RoomAdd(int index, string roomId, IEnumerable<string> udn)
    {
        Index = index;
        RoomId = roomId;
        Udn = udn;
    }

    public int Index { get; }
    public string RoomId { get; }
    public IEnumerable<string> Udn { get; }
}

internal class RoomRemove : IAction
{
    public RoomRemove(string roomId)
    {
        RoomId = roomId;
    }

    public string RoomId { get; }
}

internal class RoomListeners : IAction
{
    public RoomListeners(string roomId, IEnumerable<ListeningRoomState> listeners)
    {
        RoomId = roomId;
        Listeners = listeners;
    }

    public string RoomId { get; }
    public IEnumerable<ListeningRoomState> Listeners { get; }
}

internal class SetDiscoveryState : IAction
{
    /// <summary>
    /// Udn names the device being discovered; when it equals the store's current room value, the
    /// middleware switches the current room to RoomId.
    /// </summary>
    public SetDiscoveryState(string roomId, string udn, ERoomDiscoveryState state)
    {
        RoomId = roomId;
        Udn = udn;
        State = state;
    }

    public string RoomId { get; }
    public string Udn { get; }
    public ERoomDiscoveryState State { get; }
}

/// <summary>
/// Carries no data; the action type alone is the signal.
/// </summary>
internal class RoomDiscoveryModeratorFired : IAction
{
    public RoomDiscoveryModeratorFired()
    {
    }
}

internal class HouseSetSearching : IAction
{
    public HouseSetSearching(bool isSearching)
    {
        IsSearching = isSearching;
    }

    public bool IsSearching { get; }
}

internal class SetRoomSenderEnabled : IAction
{
    public SetRoomSenderEnabled(string roomId, bool enabled)
    {
        RoomId = roomId;
        Enabled = enabled;
    }

    public string RoomId { get; }
    public bool Enabled { get; }
}

internal class SetRoomGroupingStates : IAction
{
    public SetRoomGroupingStates(Dictionary<string, SelectedRoom.Store.RoomGroupingState> groupingStates)
    {
        GroupingStates = groupingStates;
    }

    public Dictionary<string, SelectedRoom.Store.RoomGroupingState> GroupingStates { get; }
}

internal class SetRoomBasicInfo : IAction
{
    public SetRoomBasicInfo(string roomId, IMediaMetadata metadata, IInfoMetatext metatext, EStandby standby, string transportState)
    {
        RoomId = roomId;
        RoomMetadata = metadata;
        RoomMetatext = metatext;
        Standby = standby;
        TransportState = transportState;
    }

    public string RoomId { get; }
    public IMediaMetadata RoomMetadata { get; }
    public IInfoMetatext RoomMetatext { get; }
    public EStandby Standby { get; }

    public string TransportState { get; }
}
