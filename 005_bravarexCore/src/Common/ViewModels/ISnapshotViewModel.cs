/*
 * A snapshot screen contract with an item count, a source id and an optional index list flagged by
 * HasIndexList. The generic form adds the typed virtual snapshot.
 */
using bravarex.Core.Common.Snapshots;
using CyreTro.Os.App;
using System.Collections.Generic;

namespace bravarex.Core.Common.ViewModels
{
    public interface ISnapshotViewModel : IBravarexViewModel
    {
        int SnapshotCount { get; }

        bool HasIndexList { get; }

        string SourceId { get; }

        IReadOnlyList<uint> IndexList { get; }

    }

    public interface ISnapshotViewModel<T> : ISnapshotViewModel
    {
        IVirtualSnapshot<T> Snapshot { get; }
    }
}
