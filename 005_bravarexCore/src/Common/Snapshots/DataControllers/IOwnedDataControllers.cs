namespace bravarex.Core.Common.Snapshots.DataControllers
{
    /// <summary>
    /// The sorting part as its data controller holds it: it sees each incoming snapshot first and is disposed with it.
    /// </summary>
    internal interface IOwnedSortingDataController : ISortingDataController, ISnapshotIntercepter, IDisposable
    {
    }

    /// <summary>
    /// The filtering part as its data controller holds it.
    /// </summary>
    internal interface IOwnedFilteringDataController : IFilteringDataController, ISnapshotIntercepter, IDisposable
    {
    }
}
