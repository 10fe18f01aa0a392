using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Transport control of a room's current source, with the state the room reports for it.
    /// </summary>
    public interface IStandardRoomController : ITransportController, IDisposable
    {
        IWatchable<EStandby> Standby { get; }
        IWatchable<bool> HasSourceControl { get; }
        IWatchable<string> TransportState { get; }
        IWatchable<bool> CanPause { get; }
        IWatchable<bool> CanSeek { get; }
        IWatchable<bool> CanStop { get; }
        IWatchable<bool> CanNext { get; }
        IWatchable<bool> CanPrev { get; }
        IWatchable<bool> HasPlayMode { get; }
        IWatchable<bool> Shuffle { get; }
        IWatchable<bool> Repeat { get; }
        IWatchable<bool> HasInfoNext { get; }
        IWatchable<IInfoMetadata> InfoNext { get; }
    }

    /// <summary>
    /// Track time of a room: active while the room is, with duration and position in seconds.
    /// </summary>
    public interface IStandardRoomTime : IDisposable
    {
        IWatchable<bool> Active { get; }
        IWatchable<bool> HasTime { get; }
        IWatchable<uint> Duration { get; }
        IWatchable<uint> Seconds { get; }
    }

    /// <summary>
    /// The volume controllers of a room's zone: the sender first, then the room, then its listeners.
    /// </summary>
    public interface IZoneVolumeControllerProvider : IDisposable
    {
        IWatchable<IEnumerable<IVolumeController>> VolumeControllers { get; }
        IWatchable<IVolumeController> MasterVolumeController { get; }
        IVolumeController VolumeControllerForRoom(string aRoomId);
    }

    public interface IVolumeController
    {
        string Id { get; }
        IStandardRoom Room { get; }
        IWatchable<bool> HasVolume { get; }
        IWatchable<bool> Mute { get; }
        IWatchable<uint> Volume { get; }
        IWatchable<uint> VolumeLimit { get; }

        Task SetMute(bool aValue);
        Task SetVolume(uint aValue);
        Task VolumeInc();
        Task VolumeDec();
    }
}
