/*
 * Tracks the sort option that the app's Redux state holds for one media datum and calls back when
 * it changes. The store subscription is made only when a datum is given; without one,
 * CurrentOption stays None for the object's lifetime and Dispose has nothing to release.
 */
using CyreTro.Os.App;
using meldaTo;
using Redux;
using System.Reactive.Linq;

namespace bravarex.Core.Common.Snapshots.DataControllers;

internal class SortingPreferenceWatcher : IDisposable
{
    private readonly ILog log;

    private readonly IMediaDatum datum;
    private readonly Action changedCallback;

    private readonly IDisposable storeSubscription;

    public SortingPreferenceWatcher(ILog log, IMediaDatum datum, IStore<AppState> store, Action changedCallback)
    {
        this.log = log;

        this.datum = datum;
        this.changedCallback = changedCallback;

        CurrentOption = ViewModels.ContentSorting.EContentSortingOption.None;

        // If datum is null, this is being constructed for an endpoint on top level.
        // We use the media server datum in Browse as sorting preferences are stored against these
        // and not the root datum
        if (datum != null)
        {
            storeSubscription = store.Select(state => state.Browse.SortingPreferences)
                .Subscribe(OnSortingPreferenceChanged);
        }
    }

    public ViewModels.ContentSorting.EContentSortingOption CurrentOption { get; private set; }

    /// <summary>
    /// Example: CurrentOption is None and the preferences map this datum's key to option A, so
    /// CurrentOption becomes A and the callback fires; a later emission that still holds A fires
    /// nothing. If the key is absent, CurrentOption keeps its last value.
    /// </summary>
    private void OnSortingPreferenceChanged(IDictionary<string, ViewModels.ContentSorting.EContentSortingOption> sortingPreferences)
    {
        if (datum == null)
        {
            return;
        }

        // Errors from building the key, reading the dictionary or running the callback are logged
        // and not rethrown, so the subscription keeps receiving later states.
        try
        {
            var key = ViewModels.ContentSorting.ContentSortingEndpointKeyFactory.GetEndpointKeyFor(datum);
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            if (sortingPreferences.ContainsKey(key))
            {
                var previousOption = CurrentOption;
                CurrentOption = sortingPreferences[key];
                if (previousOption != CurrentOption)
                {
                    changedCallback.Invoke();
                }
            }
        }
        catch (Exception ex)
        {
            log
                .With(nameof(SortingPreferenceWatcher), nameof(OnSortingPreferenceChanged))
                .Write($"Failed to update preference for: {datum.Id}", ex);
        }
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
            storeSubscription?.Dispose();
        }
    }
}
