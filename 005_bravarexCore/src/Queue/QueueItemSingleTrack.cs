/*
 * A queue entry that adds nothing beyond forwarding to its preset.
 */
using CyreTro.Os.App;

namespace bravarex.Core.Queue
{
    public class QueueItemSingleTrack : QueueItem, IQueueItemSingleTrack
    {
        public QueueItemSingleTrack(IMediaPreset preset)
            : base(preset) { }
    }
}
