using CyreTro.Os.App;

namespace bravarex.Core.Common.Snapshots
{
    /// <summary>
    /// Holds the current snapshot of a view model's list: a data controller updates it, the view model is told of each new one.
    /// </summary>
    public interface ISnapshotWatcher<T> : IUpdateableSessionModel<T>
    {
    }
}
