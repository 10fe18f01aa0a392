/*
 * Stands in for the queue when it is in an error state: it reports zero items and throws on every
 * Read call.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CyreTro.Os.App;

namespace bravarex.Core.Queue
{
    internal class QueueErrorSnapshot : IWatchableSnapshot<IQueueItem>
    {
        public uint Total => 0;
        public IEnumerable<uint>? Alpha => null;

        public void Read(uint aIndex, uint aCount, CancellationToken aToken, Action<IWatchableFragment<IQueueItem>> aCallback)
        {
            throw new NotSupportedException();
        }
    }
}
