
/*
 * Per-room watcher that gives a name, active and enabled flags, and a watchable snapshot of media
 * datums for cloud playlists.
 */
namespace CyreTro.Os.App
{
    public interface IStandardRoomWatcherCloudPlaylists
    {
        IStandardRoom Room { get; }
        IWatchable<string> Name { get; }
        IWatchable<bool> Active { get; }
        IWatchable<bool> Enabled { get; }
        IWatchable<IWatchableSnapshot<IMediaDatum>> Snapshot { get; }
    }
}
