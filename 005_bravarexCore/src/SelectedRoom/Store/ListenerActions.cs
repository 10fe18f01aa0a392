/*
 * Action objects that each carry one reported value for a single listener, keyed by listener id:
 * volume availability, mute, volume, volume limit, standby or grouping state. Their properties
 * have private setters, so only code inside each class can change them after construction. None of
 * these types is a case in SelectedRoomMiddleware, so they pass through it to the next dispatcher.
 */
using CyreTro.Os.App;
using Redux;

namespace bravarex.Core.SelectedRoom.Store;

class SelectedRoomListenerHasVolume: IAction
{
    public SelectedRoomListenerHasVolume(string listenerId, bool hasVolume)
    {
        ListenerId = listenerId;
        HasVolume = hasVolume;
    }

    public string ListenerId { get; private set; }
    public bool HasVolume { get; private set; }
}

class SelectedRoomListenerMute: IAction
{
    public SelectedRoomListenerMute(string listenerId, bool mute)
    {
        ListenerId = listenerId;
        Mute = mute;
    }

    public string ListenerId { get; private set; }
    public bool Mute { get; private set; }
}

class SelectedRoomListenerVolume: IAction
{
    public SelectedRoomListenerVolume(string listenerId, uint volume)
    {
        ListenerId = listenerId;
        Volume = volume;
    }

    public string ListenerId { get; private set; }
    public uint Volume { get; private set; }
}

class SelectedRoomListenerVolumeLimit: IAction
{
    public SelectedRoomListenerVolumeLimit(string listenerId, uint volumeLimit)
    {
        ListenerId = listenerId;
        VolumeLimit = volumeLimit;
    }

    public string ListenerId { get; private set; }
    public uint VolumeLimit { get; private set; }
}

class SelectedRoomListenerStandby: IAction
{
    public SelectedRoomListenerStandby(string listenerId, EStandby standby)
    {
        ListenerId = listenerId;
        Standby = standby;
    }

    public string ListenerId { get; private set; }
    public EStandby Standby { get; private set; }
}

class SelectedRoomListenerGroupingInfo: IAction
{
    public SelectedRoomListenerGroupingInfo(string listnenerId, RoomGroupingState groupingInfo)
    {
        ListenerId = listnenerId;
        GroupingInfo = groupingInfo;
    }

    public string ListenerId { get; private set; }
    /// <summary>
    /// Unlike the other properties in this file, GroupingInfo has no setter at all, so it can be
    /// assigned only in the constructor.
    /// </summary>
    public RoomGroupingState GroupingInfo { get; }
}
