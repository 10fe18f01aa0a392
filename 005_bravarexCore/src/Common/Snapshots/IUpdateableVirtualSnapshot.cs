/*
 * A virtual snapshot whose backing watchable snapshot can be swapped.
 */
using CyreTro.Os.App;

namespace bravarex.Core.Common.Snapshots
{

    public interface IUpdateableVirtualSnapshot<T> : IVirtualSnapshot<T>
    {
        void UpdateSnapshot(IWatchableSnapshot<T> newSnapshot);
    }
}
