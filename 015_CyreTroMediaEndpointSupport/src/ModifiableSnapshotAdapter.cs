/*
 * Presents a watchable snapshot that can be re-sorted and filtered. Sort and Filter hand the
 * request to their loading policy and, only when it reports a change, call UpdateSnapshot.
 * UpdateSnapshot either drops back to the original snapshot, or loads the contents in the
 * background through the filtering policy (built over the sorting policy) and swaps in a
 * list-backed WatchableSnapshot. Snapshot exposes whichever is current, and onSnapshotChanged
 * fires after each switch. A version counter makes only the latest update take effect.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    public class ModifiableSnapshotAdapter
    {
        private readonly IWatchableThread thread;
        private readonly Action onSnapshotChanged;
        private readonly Action<Exception> onSnapshotError;
        private readonly SortingLoadingPolicy sortingLoadingPolicy;
        private readonly FilteringLoadingPolicy filteringLoadingPolicy;
        private readonly IWatchableSnapshot<IMediaDatum> originalSnapshot;
        private IWatchableSnapshot<IMediaDatum> modifiedSnapshot;
        private int snapshotVersion;

        public ModifiableSnapshotAdapter(Action onSnapshotChanged, Action<Exception> onSnapshotError,
            IWatchableSnapshot<IMediaDatum> snapshot, IWatchableThread thread, ITagManager tagManager,
            CancellationToken token, ISnapshotContentLoadingPolicy<IMediaDatum> defaultLoadingPolicy,
            IReadOnlyDictionary<ITag, SortingDelegate<IMediaDatum>> sortOptions, ITag defaultSortOrder,
            ITag initialSortOrder = null, string initialFilterQuery = null)
        {
            bool changed = false;
            this.thread = thread;
            this.originalSnapshot = snapshot;
            this.onSnapshotError = onSnapshotError;
            this.onSnapshotChanged = onSnapshotChanged;

            this.sortingLoadingPolicy = new SortingLoadingPolicy(defaultLoadingPolicy, sortOptions, defaultSortOrder);
            this.filteringLoadingPolicy = new FilteringLoadingPolicy(sortingLoadingPolicy, tagManager);

            // The single '|' evaluates both calls, so the initial filter is applied even when the
            // sort already reported a change; with no change the caller is still notified once.
            if (changed |= this.sortingLoadingPolicy.Sort(initialSortOrder) | this.filteringLoadingPolicy.Filter(initialFilterQuery))
            {
                this.UpdateSnapshot(token);
            }
            else
            {
                onSnapshotChanged();
            }
        }

        /// <summary>
        /// A null modifiedSnapshot means no sort or filter is in effect.
        /// </summary>
        public IWatchableSnapshot<IMediaDatum> Snapshot => this.modifiedSnapshot ?? this.originalSnapshot;

        public ITag CurrentSortOrder => sortingLoadingPolicy.CurrentSortOrder;

        public IReadOnlyList<ITag> AvailableSortingOptions => sortingLoadingPolicy.AvailableSortingOptions;

        public bool Sort(ITag tag, CancellationToken token)
        {
            var changed = sortingLoadingPolicy.Sort(tag);
            if (changed)          
                this.UpdateSnapshot(token);

            return changed;
        }

        public string CurrentFilterTerm => filteringLoadingPolicy.CurrentFilterTerm;

        public bool Filter(string query, CancellationToken token)
        {
            var changed = filteringLoadingPolicy.Filter(query);
            if (changed)
                this.UpdateSnapshot(token);

            return changed;
        }

        private void UpdateSnapshot(CancellationToken token)
        {
            // Every update, including a reset, bumps the version, so a load still running from an
            // earlier Sort or Filter finds a newer number and throws its result away.
            var version = Interlocked.Increment(ref this.snapshotVersion);
            var sortOrderApplied = this.sortingLoadingPolicy.CurrentSortOrder != null;
            var isDefaultSortOrder = this.sortingLoadingPolicy.CurrentSortOrder == sortingLoadingPolicy.DefaultSortOrder;
            var isFilterOrderApplied = !string.IsNullOrEmpty(this.filteringLoadingPolicy.CurrentFilterTerm);
            // Example: default sort and empty filter resets; default sort with filter "rock", or
            // any other sort, loads.
            var shouldResetSortAndFilter = (!sortOrderApplied || isDefaultSortOrder) && !isFilterOrderApplied;

            if (shouldResetSortAndFilter)
            {
                this.modifiedSnapshot = null;
                this.onSnapshotChanged?.Invoke();
            }
            else
            {
                // The continuation runs on the thread pool and is skipped if the token is
                // cancelled, in which case listeners hear nothing.
                this.filteringLoadingPolicy.LoadSnapshotContents(this.originalSnapshot, token)
                    .ContinueWith(t =>
                        {
                            if (version != Volatile.Read(ref this.snapshotVersion))
                                return;
                            if (t.IsFaulted)
                            {
                                this.onSnapshotError?.Invoke(t.Exception.GetBaseException());
                            }
                            else
                            {
                                // The loaded items are copied into a list and wrapped with an
                                // identity mapping and an empty modified callback.
                                var listSnapshot = new ListSnapshot<IMediaDatum>(new List<IMediaDatum>(t.Result));
                                this.modifiedSnapshot = new WatchableSnapshot<IMediaDatum>(thread,
                                    listSnapshot,
                                    x => x,
                                    onSnapshotError, () => { });
                                this.onSnapshotChanged?.Invoke();
                            }
                        },
                        token, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
            }
        }
    }
}
