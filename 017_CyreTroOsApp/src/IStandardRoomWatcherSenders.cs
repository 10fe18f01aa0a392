
/*
 * Per-room senders watcher with active and enabled flags and a watchable snapshot of media
 * presets.
 */
namespace CyreTro.Os.App
{
    public interface IStandardRoomWatcherSenders
    {
        IStandardRoom Room { get; }
        IWatchable<bool> Active { get; }
        IWatchable<bool> Enabled { get; }

        IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot { get; }
    }
}
