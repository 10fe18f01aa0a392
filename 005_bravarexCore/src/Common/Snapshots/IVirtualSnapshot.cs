/*
 * A disposable read-only list view over a watchable snapshot that raises collection-change
 * notifications.
 */
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace bravarex.Core.Common.Snapshots
{
    public interface IVirtualSnapshot<T> : IReadOnlyList<T>, INotifyCollectionChanged, IDisposable
    {
        IWatchableSnapshot<T> Snapshot { get; }
    }
}
