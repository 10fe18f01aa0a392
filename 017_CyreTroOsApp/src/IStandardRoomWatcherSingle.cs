
/*
 * Minimal per-room watcher: the room plus watchable active and enabled flags.
 */
namespace CyreTro.Os.App
{
    public interface IStandardRoomWatcherSingle
    {
        IStandardRoom Room { get; }
        IWatchable<bool> Active { get; }
        IWatchable<bool> Enabled { get; }
    }
}
