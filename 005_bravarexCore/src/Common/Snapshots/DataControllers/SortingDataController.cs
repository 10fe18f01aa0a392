/*
 * Applies the sort preference stored for a datum to the parent DataController's session. The
 * SortingPreferenceWatcher reports preference changes, which re-apply the sort under the parent's
 * lock and put the parent into Loading when the sort is accepted. Each incoming snapshot also
 * passes through InterceptSnapshotUpdate, which re-applies the sort before watchers see it.
 */
using bravarex.Core.Common.Snapshots.Sessions;
using bravarex.Core.Common.ViewModels.ContentSorting;
using CyreTro.Os.App;
using meldaTo;
using Redux;

namespace bravarex.Core.Common.Snapshots.DataControllers;

internal class SortingDataController : IOwnedSortingDataController, ISnapshotIntercepter
{
    private IDataControllerInternal parent;
    private readonly SortingPreferenceWatcher sortingPreferenceWatcher;

    public SortingDataController(ILog log, IMediaDatum datum, IStore<AppState> store, IDataControllerInternal parent)
    {
        this.parent = parent;

        sortingPreferenceWatcher = new SortingPreferenceWatcher(log, datum, store, OnSortingPreferenceChanged);
    }

    public int MaxItemCountForSorting => parent.SessionController?.MaxItemCountForSortingAndFiltering ?? 0;

    /// <summary>
    /// With no session the limit is 0, so any non-empty snapshot exceeds it.
    /// </summary>
    public bool ItemCountExceedsSortingLimit => parent.CurrentSnapshotTotal > MaxItemCountForSorting;

    public virtual EContentSortingOption CurrentSortOption => sortingPreferenceWatcher.CurrentOption;

    public virtual IReadOnlyList<ITag> AvailableSortingOptions => parent.SessionController?.SortingOptions ?? Array.Empty<ITag>();

    /// <summary>
    /// Runs only when the filtering controller has not already claimed the snapshot; a true result
    /// keeps the snapshot from the parent's watchers.
    /// </summary>
    public bool InterceptSnapshotUpdate(IWatchableSnapshot<IMediaDatum> incomingSnapshot)
    {
        var session = parent.SessionController;
        if (session == null)
        {
            return false;
        }

        if (!session.Capabilities.Contains(EMediaEndpointSessionCapabilities.Sort))
        {
            return false;
        }
        
        return TryApplySort();
    }

    private void OnSortingPreferenceChanged()
    {
        parent.ExecuteWhilePreventingSnapshotUpdates(() =>
        {
            if (TryApplySort())
            {
                parent.SetLoading();
            }
        });
    }

    private bool TryApplySort()
    {
        var session = parent.SessionController;
        if (session == null)
        {
            return false;
        }

        // A null tag is treated as the default option and is passed to Sort unchanged; a non-null
        // tag must appear in the session's SortingOptions, otherwise nothing is sorted and false
        // is returned.
        var sortTag = ContentSortingMapper.FromOption(sortingPreferenceWatcher.CurrentOption);
        var defaultOptionSelected = sortTag == null;
        var sortingOptionIsSupported = sortTag != null && session.SortingOptions.Contains(sortTag);
        if (!defaultOptionSelected && !sortingOptionIsSupported)
        {
            return false;
        }

        return session.Sort(sortTag);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // ReSharper disable once InvertIf
        if (disposing)
        {
            sortingPreferenceWatcher.Dispose();
        }
    }
}
