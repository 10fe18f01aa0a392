/*
 * Holds the text filter for one DataController and asks the parent's session to apply it, both
 * when a new term is set and whenever a snapshot arrives.
 */
using bravarex.Core.Common.Snapshots.Sessions;
using bravarex.Core.Common.ViewModels.ContentSorting;
using CyreTro.Os.App;

namespace bravarex.Core.Common.Snapshots.DataControllers;

internal class FilteringDataController : IOwnedFilteringDataController, ISnapshotIntercepter
{
    private readonly IDataControllerInternal parent;
    private string currentFilterTerm;

    public FilteringDataController(IDataControllerInternal parent)
    {
        this.parent = parent;
        currentFilterTerm = string.Empty;
    }

    public string CurrentFilterTerm => currentFilterTerm;

    public int MaxItemCountForFiltering => parent.SessionController?.MaxItemCountForSortingAndFiltering ?? 0;

    public bool FilteredOutAllItems => parent.CurrentSnapshotTotal == 0;

    /// <summary>
    /// With no session the limit is 0, so any snapshot with at least one item counts as exceeding
    /// it.
    /// </summary>
    public bool ItemCountExceedsFilteringLimit => parent.CurrentSnapshotTotal > MaxItemCountForFiltering;

    public void SetNewFilterTerm(string filterTerm)
    {
        currentFilterTerm = filterTerm;
        // Runs under the parent's lock, so no snapshot reaches watchers while the session starts
        // filtering; a true result from Filter puts the parent into Loading.
        parent.ExecuteWhilePreventingSnapshotUpdates(() =>
        {
            if (parent.SessionController?.Filter(currentFilterTerm) == true)
            {
                parent.SetLoading();
            }
        });
    }
    
    /// <summary>
    /// Called from DataController.UpdateSnapshot before watchers are notified, and returns the
    /// session's Filter result; true holds the snapshot back from watchers. With no session, no
    /// Filter capability or an empty term, the snapshot passes through.
    /// </summary>
    public bool InterceptSnapshotUpdate(IWatchableSnapshot<IMediaDatum> incomingSnapshot)
    {
        var session = parent.SessionController;
        if (session == null)
        {
            return false;
        }

        if (!session.Capabilities.Contains(EMediaEndpointSessionCapabilities.Filter))
        {
            return false;
        }

        if (string.IsNullOrEmpty(currentFilterTerm))
        {
            return false;
        }

        return session.Filter(currentFilterTerm);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // Nothing to clean up yet
    }
}
