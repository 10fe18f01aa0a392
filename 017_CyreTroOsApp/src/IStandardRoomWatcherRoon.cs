
/*
 * Per-room Roon watcher with a name, active and enabled flags, and a watchable topology source.
 */
namespace CyreTro.Os.App
{
    public interface IStandardRoomWatcherRoon
    {
        IStandardRoom Room { get; }
        IWatchable<string> Name { get; }
        IWatchable<bool> Active { get; }
        IWatchable<bool> Enabled { get; }

        IWatchable<ITopologySource> Source { get; }
    }
}
