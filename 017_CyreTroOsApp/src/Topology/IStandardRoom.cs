using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A room of the house: its sources and groups, standby, zone sender/receiver and the
    /// controllers created for it.
    /// </summary>
    public interface IStandardRoom
    {
        string Id { get; }
        string Name { get; }
        string ModelName { get; }
        string Location { get; }
        string ProductImageUri { get; }
        string ProductHiresImageUri { get; }

        ITopologyNetwork Network { get; }

        IWatchable<IEnumerable<ITopologyGroup>> Groups { get; }
        IWatchable<IEnumerable<ITopologySource>> Sources { get; }
        IWatchable<ITopologySource> Source { get; }
        IWatchable<EStandby> Standby { get; }
        IWatchable<IZoneSender> ZoneSender { get; }
        IWatchable<IZoneReceiver> ZoneReceiver { get; }
        IWatchableOrdered<IStandardRoom> StaticZoneReceivers { get; }

        IStandardRoomController CreateController();
        IStandardRoomInfo CreateInfoController();
        IStandardRoomTime CreateTimeController();
        IZoneVolumeControllerProvider CreateZoneVolumeControllerProvider();

        void SetStandby(bool aValue);
        Task Play(string aUri, IMediaDatum aDatum);
        Task PlayMix(string aUri);
        Task SetRadioPresetAccount(string aAccount);
        void GroupWith(IStandardRoom aSenderRoom);
        void UnGroup();
    }

    /// <summary>
    /// eOn: the room is in standby; eOff: it is out of standby (callers also name this eActive and
    /// eStandbyOff).
    /// </summary>
    public enum EStandby
    {
        eOn,
        eOff,
        eActive = eOff,
        eStandbyOff = eOff,
        eStandbyNotSupported,
        eError
    }
}
