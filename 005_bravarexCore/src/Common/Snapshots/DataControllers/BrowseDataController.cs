/*
 * Sets up browsing of one media datum. The constructor stores the datum and the app store, then
 * starts watching for endpoint changes. For a given endpoint, the first override builds a session
 * controller that browses that datum. The second builds a sorting controller from the datum, the
 * store and this controller.
 */
using bravarex.Core.Common.Snapshots.Sessions;
using meldaTo;
using CyreTro.Os.App;

namespace bravarex.Core.Common.Snapshots.DataControllers
{
  internal class BrowseDataController : DataController
  {
    private readonly IMediaDatum datum;
    private readonly Redux.IStore<AppState> store;

    public BrowseDataController(string id, string endpointId, ILog log, DataControllerFactory parent,
      IEndpointAvailabilityManager endpointAvailablityManager, Redux.IStore<AppState> store, IMediaDatum datum, string[] locale, System.Action<System.Exception> onErrorHandler,
      IWatchableThread thread)
    : base(id, endpointId, log, parent, endpointAvailablityManager, locale, onErrorHandler, thread)
    {
      this.datum = datum;
      this.store = store;
      // Kept after the field assignments, so any factory call it leads to sees datum and store
      // already set.
      StartWatchingForEndpointChanges();
    }

    protected override ISessionController CreateSessionController(IProxyMediaEndpoint endpoint)
    {
      return new SessionBrowseController(datum, this, endpoint, Locale, HandleError, Thread);
    }

    protected override IOwnedSortingDataController CreateSortingDataController()
    {
      // With no datum there is nothing to sort, so callers receive null.
      if (datum == null)
        return null;

      return new SortingDataController(Log, datum, store, this);
    }
  }
}
