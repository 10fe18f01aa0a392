using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// Sorts a list of items into a new list (see ContentSorters).
    /// </summary>
    public delegate IReadOnlyList<T> SortingDelegate<T>(IEnumerable<T> items);

    /// <summary>
    /// Loads through the wrapped policy and orders the result by the current sort option; a null sorter keeps
    /// the loaded (server) order.
    /// </summary>
    public class SortingLoadingPolicy : ISnapshotContentLoadingPolicy<IMediaDatum>
    {
        private readonly ISnapshotContentLoadingPolicy<IMediaDatum> loadingPolicy;
        private readonly IReadOnlyDictionary<ITag, SortingDelegate<IMediaDatum>> sortOptions;

        public SortingLoadingPolicy(ISnapshotContentLoadingPolicy<IMediaDatum> loadingPolicy,
            IReadOnlyDictionary<ITag, SortingDelegate<IMediaDatum>> sortOptions, ITag defaultSortOrder)
        {
            this.loadingPolicy = loadingPolicy;
            this.sortOptions = sortOptions;
            DefaultSortOrder = defaultSortOrder;
            CurrentSortOrder = defaultSortOrder;
        }

        public ITag DefaultSortOrder { get; }

        public ITag CurrentSortOrder { get; private set; }

        public IReadOnlyList<ITag> AvailableSortingOptions => sortOptions.Keys.ToList();

        /// <summary>
        /// Returns true only when the order changed; null, the current order and orders not offered are ignored.
        /// </summary>
        public bool Sort(ITag sortOrder)
        {
            if (sortOrder == null || sortOrder == CurrentSortOrder || !sortOptions.ContainsKey(sortOrder))
            {
                return false;
            }

            CurrentSortOrder = sortOrder;
            return true;
        }

        public Task<IEnumerable<IMediaDatum>> LoadSnapshotContents(IWatchableSnapshot<IMediaDatum> snapshot, CancellationToken token)
        {
            // The sorter is taken when loading starts, so a later Sort call does not change this load.
            SortingDelegate<IMediaDatum> sorter = null;
            if (CurrentSortOrder != null)
            {
                sortOptions.TryGetValue(CurrentSortOrder, out sorter);
            }

            return loadingPolicy.LoadSnapshotContents(snapshot, token)
                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        throw t.Exception.GetBaseException();
                    }

                    return sorter == null ? t.Result : sorter(t.Result);
                }, token, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }
    }
}
