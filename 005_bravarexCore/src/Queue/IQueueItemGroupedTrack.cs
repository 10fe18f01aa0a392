/*
 * Queue track entry that exposes a group header.
 */
using CyreTro.Os.App;
using System.Collections.Generic;

namespace bravarex.Core.Queue
{
    public interface IQueueItemGroupedTrack
    {
        IQueueItemHeader Header { get; }
    }
}
