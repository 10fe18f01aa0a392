/*
 * A disposable reader over a watchable snapshot. It schedules fetches by index and count and
 * reports results and errors through write-only callbacks.
 */
using CyreTro.Os.App;
using System;
using System.Collections.Generic;

namespace bravarex.Core.Common.Snapshots
{
    public interface ISnapshotReader<T> : IDisposable
    {
        uint Total { get; }

        IWatchableSnapshot<T> Snapshot { get; }

        Action<Exception> ErrorCallback { set; }

        Action<uint, IList<T>> FetchCallback { set; }

        void ScheduleFetch(uint index, uint count);

        void ReadAhead(int index);
    }

}
