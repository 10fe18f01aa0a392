using CyreTro.Os.App;

namespace bravarex.Core.Queue
{
    /// <summary>
    /// One row of the queue: a playlist preset as the queue shows it (single track, grouped track or group header).
    /// </summary>
    public interface IQueueItem : IMediaPreset
    {
    }

    /// <summary>
    /// A queue row for a track outside any group.
    /// </summary>
    public interface IQueueItemSingleTrack : IQueueItem
    {
    }
}
