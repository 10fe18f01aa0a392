/*
 * A queue entry that forwards to its preset and also holds the header passed when it is
 * constructed.
 */
using CyreTro.Os.App;

namespace bravarex.Core.Queue
{
    public class QueueItemGroupedTrack : QueueItem, IQueueItemGroupedTrack
    {
        public QueueItemGroupedTrack(IMediaPreset preset, IQueueItemHeader header) : base(preset)
        {
            Header = header;
        }

        public IQueueItemHeader Header { get; }
    }
}
