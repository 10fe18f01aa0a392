/*
 * Empty snapshot with zero items and no alpha map; Read throws NotSupportedException, so callers
 * have to check Total before reading.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CyreTro.Os.App;

namespace bravarex.Core.Common.Snapshots
{
    internal class NullSnapshot<T> : IWatchableSnapshot<T>
    {
        public uint Total => 0;

        public IEnumerable<uint> Alpha => null;

        public void Read(uint aIndex, uint aCount, CancellationToken aToken, Action<IWatchableFragment<T>> aCallback)
        {
            throw new NotSupportedException();
        }
    }
}
