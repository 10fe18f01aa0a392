/*
 * A queue entry that forwards to its preset and carries a Range of offsets fixed when it is
 * constructed.
 */
using CyreTro.Os.App;
using Range = Core.Common.Support.Range;

namespace bravarex.Core.Queue
{
    public class QueueItemHeader : QueueItem, IQueueItemHeader
    {
        public QueueItemHeader(IMediaPreset preset, Range offsets)
            : base(preset)
        {
            Offsets = offsets;
        }

        public Range Offsets { get; }
    }
}
