using bravarex.Core.Common.Snapshots.Sessions;
using bravarex.Core.Common.ViewModels.ContentSorting;
using CyreTro.Os.App;
using meldaTo;
using System.Reactive.Subjects;

namespace bravarex.Core.Common.Snapshots.DataControllers;
/// <summary>
/// A class which contains all the logic to retrieve and listen to snapshot changes. This class receives events from the UI and triggers changes 
/// to session controllers as a result. This class is designed to interface with the Snapshot manager so that it can receive snapshot updates from the session and
/// pass them on to the snapshot manager
/// </summary>

abstract class DataController : IDataController, IDataControllerInternal, IUpdateableSessionModel<IMediaDatum>
{
    /// <summary>
    /// Guards watchers, currentSnapshot and sessionController. The factory holds its own lock while
    /// calling AddWatcher, which takes this one, so the lock order is factory first, then
    /// controller.
    /// </summary>
    private readonly object lockObj;

    private readonly DisposeHandler disposeHandler;
    private readonly DataControllerFactory parent;
    private readonly Action<Exception> errorCallback;

    private readonly List<IUpdateableSessionModel<IMediaDatum>> watchers;
    private readonly BehaviorSubject<EDataControllerState> observableState;

    private readonly IEndpointAvailabilityManager endpointAvailabilityManager;

    private IDisposable endpointWatcher;
    private IProxyMediaEndpoint currentEndpoint;

    private ISessionController sessionController;
    private IWatchableSnapshot<IMediaDatum> currentSnapshot;

    private IOwnedSortingDataController sortingDataController;
    private IOwnedFilteringDataController filteringDataController;

    protected abstract ISessionController CreateSessionController(IProxyMediaEndpoint endpoint);

    public DataController(
        string id,
        string endpointId,

        ILog log,
        DataControllerFactory parent,
        IEndpointAvailabilityManager endpointAvailabilityManager,

        string[] locale,

        Action<Exception> onErrorHandler,

        IWatchableThread thread)
    {
        Id = id;
        Log = log;
        MediaEndpointId = endpointId;

        this.parent = parent;
        Thread = thread;
        Locale = locale;

        errorCallback = onErrorHandler;
        this.endpointAvailabilityManager = endpointAvailabilityManager;


        lockObj = new object();
        currentSnapshot = null;

        sessionController = null;

        // Setting up Rx machinery
        disposeHandler = new DisposeHandler();
        watchers = new List<IUpdateableSessionModel<IMediaDatum>>();
        // Starts at NoEndpoint, so subscribers see that state until the first availability
        // callback arrives.
        observableState = new BehaviorSubject<EDataControllerState>(EDataControllerState.NoEndpoint);
    }

    public string Id { get; }
    public IObservable<EDataControllerState> State => observableState;
    public string MediaEndpointId { get; }

    public bool CanPerformContentSorting => CanContentSort();
    public ISortingDataController SortingDataController => sortingDataController;

    public bool CanPerformContentFiltering => CanContentFilter();
    public IFilteringDataController FilteringDataController => filteringDataController;

    // Tries to send the current snapshot by invoking UpdateSnapshot on the device. 
    // If there is no snapshot, the current snapshot will be updated when something happens
    // IMPORTANT: this method assumes that all further updates will overrite the snapshot UpdateSnapshot,
    //            if this is not the case this approach of updating is not thread-safe
    public void AddWatcher(IUpdateableSessionModel<IMediaDatum> watcher)
    {
        lock (lockObj)
        {
            watchers.Add(watcher);

            if (currentSnapshot is not null)
            {
                // The lambda reads currentSnapshot when it runs, not when it is scheduled. The new
                // watcher therefore gets whichever snapshot is latest at that point.
                Thread.ScheduleWhenNotDisposed(disposeHandler, () =>
                {
                    lock (lockObj)
                    {
                        watcher.UpdateSnapshot(currentSnapshot);
                    }
                });
            }
        }
    }

    public void RemoveWatcher(IUpdateableSessionModel<IMediaDatum> watcher)
    {
        // RemoveController is called outside lockObj. The factory lock is normally taken before
        // this one, so taking it while holding lockObj would reverse the lock order.
        bool shouldDispose = false;
        lock (lockObj)
        {
            watchers.Remove(watcher);
            shouldDispose = watchers.Count == 0;
        }

        // This will cleanup sessions that are no longer watched for snapshot updates if they are no longer needed
        // this should be an uncommon operation, but is mainly to help cleanup stuff from any sessions that have multiple endpoints
        // for media endpoints in a list there will always be an owner and so will never be destroyed here, but pinned devices are
        // created through GetOrCreateBrowse so we must cleanup after ourselves there.
        if (shouldDispose)
        {
            // The factory removes this controller and disposes it, so the instance must not be
            // used after the last watcher leaves.
            parent.RemoveController(Id);
        }
    }

    public void Reload()
    {
        lock (lockObj)
        {
            // Reuses the last known endpoint. With no endpoint, the session is dropped and the
            // state goes back to NoEndpoint.
            var isPresent = currentEndpoint is not null;
            TryLoadContent(isPresent);
        }
    }

    /// <summary>
    /// The current log to use
    /// </summary>
    protected ILog Log { get; }

    /// <summary>
    /// The ISO 639-1 backup language cultures to use in order to update content when possible. This permits for a more robust method for retrieving different content
    /// when we fail to receive localised content.
    /// </summary>
    protected string[] Locale { get; }

    /// <summary>
    /// The thread we should be executing our logic on to update snapshots and receive updates on
    /// </summary>
    protected IWatchableThread Thread { get; }

    protected void HandleError(Exception ex)
    {
        Log
            .With(GetType().Name, nameof(HandleError))
            .Write("Error encountered when loading content.", ex);

        disposeHandler.WhenNotDisposed(() =>
        {
            // errorCallback may be null. The Error state is still published.
            errorCallback?.Invoke(ex);
            observableState.OnNext(EDataControllerState.Error);
        });
    }

    public ISessionController SessionController => sessionController;
    public uint CurrentSnapshotTotal => currentSnapshot?.Total ?? 0;

    /// <summary>
    /// Executes an action while preventing updates from being sent to watchers
    /// </summary>
    /// <param name="action">The action to execute</param>
    public void ExecuteWhilePreventingSnapshotUpdates(Action action)
    {
        lock (lockObj)
        {
            // Runs under the same lock as UpdateSnapshot, so updates from other threads wait until
            // the action finishes. The lock is re-entrant, so an update raised synchronously on
            // this thread inside the action is not held back.
            action.Invoke();
        }
    }

    public void SetLoading()
    {
        observableState.OnNext(EDataControllerState.Loading);
    }

    /* ISessionModel API */

    public IWatchable<INeverNull<IWatchableSnapshot<IMediaDatum>>> Snapshot => throw new NotImplementedException("This method should never be called directly");
    
    /// <summary>
    /// Pass snapshot updates to the snapshot watchers.
    /// This is the main method for pushing changes to our view model
    /// </summary>
    /// <param name="incomingSnapshot">The new snapshot</param>
    public void UpdateSnapshot(IWatchableSnapshot<IMediaDatum> incomingSnapshot)
    {
        lock (lockObj)
        {
            // Stored before the interceptors run, so CurrentSnapshotTotal already reflects the
            // incoming snapshot while they decide.
            currentSnapshot = incomingSnapshot;

            // Filtering is checked before sorting. A true result holds the snapshot back from
            // watchers, and the state does not change to ContentLoaded until a later update passes
            // through. When the filter intercepts, the sort is not tried for this snapshot.
            if (filteringDataController?.InterceptSnapshotUpdate(incomingSnapshot) == true)
            {
                return;
            }

            if (sortingDataController?.InterceptSnapshotUpdate(incomingSnapshot) == true)
            {
                return;
            }

            foreach (var watcher in watchers)
            {
                watcher.UpdateSnapshot(currentSnapshot);
            }
        }

        // Published outside the lock, and only when watchers actually received the snapshot.
        observableState.OnNext(EDataControllerState.ContentLoaded);
    }
    
    /// <summary>
    /// Begin watching for changes in endpoint availability.
    /// This method should be called when the DataController is ready to reacted to newly appearing/disappearing endpoints
    /// This method should not be the first method called in the constructor, as the
    /// registration is async on the actual endpoint availability manager so we may
    /// create and cleanup data controllers faster than we can register for their watchers
    /// without careful synchronisation
    /// </summary>
    protected void StartWatchingForEndpointChanges()
    {
        // Created before subscribing, so the first availability callback and snapshot already find
        // the interceptors in place.
        sortingDataController = CreateSortingDataController();
        filteringDataController = CreateFilteringDataController();
        // Register to receive async notifications from endpoint manager when changes appear/disappear
        endpointWatcher = endpointAvailabilityManager.SubscribeForChangesOn(MediaEndpointId, OnEndpointAvailabilityChanged);
    }

    /// <summary>
    /// Triggers when an endpoint appears/disappears. This will handle the state transition
    /// and create a session for that endpoint to observe
    /// </summary>
    /// <param name="isPresent">Indicates whether our endpoint we're watching for is present</param>
    /// <param name="endpoint">The proxy to use to create a session that observes that media endpoint</param>
    private void OnEndpointAvailabilityChanged(bool isPresent, IProxyMediaEndpoint endpoint)
    {
        // Ignores callbacks where both presence and endpoint are unchanged, which avoids
        // recreating an identical session.
        if (currentEndpoint is not null == isPresent && endpoint == currentEndpoint)
        {
            return;
        }

        currentEndpoint = endpoint;

        disposeHandler.WhenNotDisposed(() =>
        {
            TryLoadContent(isPresent);
        });
    }

    private void TryLoadContent(bool isPresent)
    {
        lock (lockObj)
        {
            // The old session is disposed before the new one is created, so at most one session
            // feeds this controller.
            sessionController?.Dispose();
            sessionController = null;

            if (isPresent)
            {
                // Set before creating the session. A snapshot delivered synchronously by
                // GenerateSnapshot then ends in ContentLoaded rather than being overwritten by
                // Loading.
                SetLoading();

                sessionController = CreateSessionController(currentEndpoint);
                sessionController.GenerateSnapshot();
            }
            else
            {
                observableState.OnNext(EDataControllerState.NoEndpoint);
            }
        }
    }

    protected virtual IOwnedSortingDataController CreateSortingDataController()
    {
        // Null means no sorting; CanContentSort is then always false.
        return null;
    }

    protected virtual IOwnedFilteringDataController CreateFilteringDataController()
    {
        return new FilteringDataController(this);
    }

    private bool CanContentSort()
    {
        if (sessionController == null ||
            currentSnapshot == null ||
            sortingDataController == null)
        {
            return false;
        }

        var capsAllowSorting = sessionController.Capabilities.Contains(EMediaEndpointSessionCapabilities.Sort);
        // Needs at least 3 items. For example, Total 2 gives false and Total 3 gives true.
        var areMultipleItemsPresent = currentSnapshot.Total > 2;

        return capsAllowSorting &&
               areMultipleItemsPresent;
    }

    private bool CanContentFilter()
    {
        if (sessionController == null ||
            currentSnapshot == null ||
            filteringDataController == null)
        {
            return false;
        }

        var capsAllowFiltering = sessionController.Capabilities.Contains(EMediaEndpointSessionCapabilities.Filter);
        if (!capsAllowFiltering)
        {
            return false;
        }

        // A term that is already set keeps filtering available even when it matched 0 or 1 items,
        // so the user can still change or clear it.
        var filterTermAlreadySet = !string.IsNullOrEmpty(filteringDataController.CurrentFilterTerm);
        // Needs at least 2 items when no term is set.
        var itemsPresentInQueue = currentSnapshot.Total > 1;
        return filterTermAlreadySet || itemsPresentInQueue;
    }

    /* State Management */
    #region IDisposable Support

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposing)
        {
            return;
        }

        disposeHandler.Dispose();
        endpointWatcher.Dispose();
        sortingDataController?.Dispose();
        sortingDataController = null;

        filteringDataController?.Dispose();
        filteringDataController = null;

        sessionController?.Dispose();
        sessionController = null;

        observableState.Dispose();

        currentSnapshot = null;
    }

    #endregion
}
