/*
 * Serves browse requests for the radio service as watchable snapshots of media data. List handles
 * two root tags: featured lists categories, and favourites lists favourite channels. Browse uses
 * the browse tree to tell favourite-stations nodes from category nodes. Each request first renews
 * the cancellation token so results of earlier in-flight fetches are dropped. CreateSnapshot then,
 * on the watchable thread, resubscribes to favourites changes and fetches; every later change
 * refetches with the same token. Results return via the watchable thread, are stored in iSnapshot
 * and announced through the caller's callback, while failures go to the Error action unless
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.CalmRadio.MediaEndpoint
{
    class CalmRadioMediaEndpointSession : IMediaEndpointSession, IDisposable
    {
        private readonly ITagManager iTagManager;
        private readonly IWatchableThread iWatchableThread;
        private readonly CalmRadioClient iClient;
        private readonly CalmRadioMediaDatumFactory iFactory;
        private readonly DisposeHandler iDisposeHandler;
        private readonly ILocalisation iLocalisation;
        private readonly CancellationToken iCancellationToken;
        private readonly ICalmRadioFavouritesManager iFavouritesManager;
        private readonly IBrowseTreeSupport iBrowseTreeSupport;

        /// <summary>
        /// Set through Error; when null, OnError drops the exception.
        /// </summary>
        private Action<Exception> iErrorAction;
        private IWatchableSnapshot<IMediaDatum> iSnapshot;
        /// <summary>
        /// Source for the latest request's token, replaced by every List or Browse.
        /// </summary>
        private CancellationTokenSource iCancellationTokenSource;
        /// <summary>
        /// Favourites-change subscription belonging to the latest request; replaced per request and
        /// released on Dispose.
        /// </summary>
        private IDisposable iFavouritesWatcher;

        /// <summary>
        /// Hint strings stored on datums so IBrowseTreeSupport.Search can later find favourites and
        /// category ancestors by walking up the tree.
        /// </summary>
        private const string kRoot = "root";
        private const string kFavouritesHint = "favourites";
        private const string kFavouriteStationsHint = "stations";
        private const string kCategoryHint = "category";

        /// <summary>
        /// The session offers no capabilities or sorting options, which matches Sort and Filter
        /// throwing.
        /// </summary>
        public IReadOnlyList<EMediaEndpointSessionCapabilities> Capabilities { get; private set; } = Array.Empty<EMediaEndpointSessionCapabilities>();

        public IReadOnlyList<ITag> SortingOptions { get; private set; } = Array.Empty<ITag>();

        public CalmRadioMediaEndpointSession(
            ITagManager aTagManager,
            IWatchableThread aWatchableThread,
            CalmRadioClient aClient,
            ILocalisation aLocalisation,
            CancellationToken aCancellationToken,
            ICalmRadioFavouritesManager aFavouritesManager,
            meldaTo.ILog aLog,
            CalmRadioMediaDatumFactory aFactory,
            IBrowseTreeSupport aBrowseTreeSupport)
        {
            iTagManager = aTagManager;
            iFavouritesManager = aFavouritesManager;
            iWatchableThread = aWatchableThread;
            iClient = aClient;
            iFactory = aFactory;
            iDisposeHandler = new DisposeHandler();
            iLocalisation = aLocalisation;
            iCancellationToken = aCancellationToken;
            iBrowseTreeSupport = aBrowseTreeSupport;
        }

        #region IMediaEndpointSession implementation

        public int MaxItemCountForSortingAndFiltering => 0;
        public bool Sort(ITag tag) => throw new InvalidOperationException("Sorting is not available on this session");
        public bool Filter(string query) => throw new InvalidOperationException("Filtering is not available on this session");

        public IWatchableSnapshot<IMediaDatum> Snapshot
        {
            get
            {
                // Reads under the dispose handler's lock so the getter does not race with
                // disposal.
                using (iDisposeHandler.Lock())
                    return iSnapshot;
            }
        }

        public Action<Exception> Error
        {
            set
            {
                iErrorAction = value;
            }
        }

        public void List(ITag aTag, Action aCallback)
        {
            // Renewing first cancels the previous request's token, so its pending continuations
            // see cancellation and skip the callback.
            var token = RenewCancellationToken();

            // Synthetic parent with the tag id as its id, giving created items a parent chain the
            // browse tree can search.
            var fakeRootDatum = iFactory.CreateContainer(null,
                                                        kRoot,
                                                        aTag.Id.ToString(),
                                                        string.Empty,
                                                        null);

            if (aTag.Id == iTagManager.Browse.Featured.Id)
            {
                // Categories get a category hint and their own id, which Browse later retrieves to
                // list that category's channels; favourites are not refreshed here (false).
                CreateSnapshot(() => iClient.GetCategories(token),
                           aCategory => iFactory.CreateCategory(fakeRootDatum,
                                                                kCategoryHint,
                                                                aCategory.Id,
                                                                aCategory),
                           token,
                           CreateSnapshotCallback(aCallback),
                           false);
            }
            else if (aTag.Id == iTagManager.Browse.Favourites.Id)
            {
                CreateSnapshot(() => iClient.GetFavouriteChannels(token),
                               aChannel => iFactory.CreateChannel(fakeRootDatum,
                                                                  aChannel,
                                                                  iFavouritesManager.FavouriteIds.Contains(aChannel.Id),
                                                                  iClient.Credentials.IsPaidSubscription),
                               token,
                               CreateSnapshotCallback(aCallback),
                               true);
            }
            else
            {
                // Only the featured and favourites tags are supported by List.
                Do.Assert(false);
            }
        }

        public void Browse(IMediaDatum aDatum, Action aCallback, bool fromTrackCollector = false)
        {
            var token = RenewCancellationToken();

            // Looks up the favourites hint among aDatum's ancestors; the value equals "stations"
            // only inside the favourite-stations branch.
            var parent = iBrowseTreeSupport.Search(aDatum, kFavouritesHint, false);
            if (parent == kFavouriteStationsHint)
            {
                CreateSnapshot(() => iClient.GetFavouriteChannels(token),
                                      aChannel => iFactory.CreateChannel(aDatum,
                                                                         aChannel,
                                                                         iFavouritesManager.FavouriteIds.Contains(aChannel.Id),
                                                                         iClient.Credentials.IsPaidSubscription),
                                      token,
                                      CreateSnapshotCallback(aCallback),
                                      true);
            }
            else
            {
                // Any other node must sit under a category whose id was stored with the category
                // hint.
                var categoryId = iBrowseTreeSupport.Search(aDatum, kCategoryHint, false);
                Do.Assert(categoryId != null);
                CreateSnapshot(() => iClient.GetChannels(categoryId, token),
                               aChannel => iFactory.CreateChannel(aDatum,
                                                                  aChannel,
                                                                  iFavouritesManager.FavouriteIds.Contains(aChannel.Id),
                                                                  iClient.Credentials.IsPaidSubscription),
                               token,
                               CreateSnapshotCallback(aCallback),
                               true);
            }
        }

        public void Match(ITag aTag, string aValue, Action aCallback) => throw new NotSupportedException();

        public void Search(string aValue, Action aAction) => throw new NotSupportedException();

        public void Link(ITag aTag, string aValue, Action aCallback) => throw new NotSupportedException();

        /// <summary>
        /// Must run on the watchable thread. Cancels but does not dispose the previous source, then
        /// returns a fresh token.
        /// </summary>
        private CancellationToken RenewCancellationToken()
        {
            iWatchableThread.Assert();

            if (iCancellationTokenSource != null)
                iCancellationTokenSource.Cancel();

            iCancellationTokenSource = new CancellationTokenSource();
            return iCancellationTokenSource.Token;
        }

        /// <summary>
        /// Stores the snapshot before invoking the callback, so Snapshot already returns the new
        /// data inside it.
        /// </summary>
        private Action<IWatchableSnapshot<IMediaDatum>> CreateSnapshotCallback(Action aCallback)
        {
            return aSnapshot =>
            {
                iWatchableThread.Assert();
                iSnapshot = aSnapshot;
                aCallback();
            };
        }

        private void CreateSnapshot<T>(Func<Task<ISnapshot<T>>> aSnapshotFn,
                                       Func<T, IMediaDatum> aFactoryFn,
                                       CancellationToken aCancellationToken,
                                       Action<IWatchableSnapshot<IMediaDatum>> aCallback,
                                       bool aRefreshFavourites)
        {
            iWatchableThread.Schedule(() =>
            {
                iDisposeHandler.WhenNotDisposed(() =>
                {
                    // Dropping the old watcher stops favourites changes from rerunning a
                    // superseded request's fetch.
                    if (iFavouritesWatcher != null)
                    {
                        iFavouritesWatcher.Dispose();
                        iFavouritesWatcher = null;
                    }

                    // Passes the station tag and the refresh flag, which is true for channel
                    // listings and false for categories.
                    iFavouritesManager.Signal(iTagManager.Radio.Station, aRefreshFavourites);
                    // Each favourites change reruns the same fetch with the same token; once a
                    // newer request cancels it, those results are ignored.
                    iFavouritesWatcher = iFavouritesManager.WhenFavouritesChange
                        .Subscribe(_ => DoCreateSnapshot(aSnapshotFn,
                                                         aFactoryFn,
                                                         aCancellationToken,
                                                         aCallback));
                    // Initial fetch for this request, separate from the change-driven refetches.
                    DoCreateSnapshot(aSnapshotFn,
                                     aFactoryFn,
                                     aCancellationToken,
                                     aCallback);
                });
            });
        }

        private void DoCreateSnapshot<T>(Func<Task<ISnapshot<T>>> aSnapshotFn,
                                       Func<T, IMediaDatum> aFactoryFn,
                                       CancellationToken aCancellationToken,
                                       Action<IWatchableSnapshot<IMediaDatum>> aCallback)
        {
            // Catches exceptions thrown synchronously by aSnapshotFn before any task exists.
            try
            {
                var task = aSnapshotFn();
                // Runs only on success and while the token is live. The token is checked again on
                // the watchable thread because a newer request may arrive between completion and
                // scheduling. A null result produces no callback.
                task.ContinueWith(aTask => iWatchableThread.Schedule(() =>
                {
                    if (aCancellationToken.IsCancellationRequested)
                        return;

                    if (aTask.Result != null)
                    {
                        aCallback(new WatchableSnapshot<T>(iWatchableThread,
                                                           aTask.Result,
                                                           aFactoryFn,
                                                           OnError,
                                                           () => { }));
                    }
                }), aCancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);

                // Also runs for a cancelled antecedent, but then does nothing because only faults
                // are reported; faults after cancellation are suppressed.
                task.ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        var eAggregate = t.Exception;
                        if (!aCancellationToken.IsCancellationRequested)
                            OnError(eAggregate.InnerException);
                    }
                }, TaskContinuationOptions.NotOnRanToCompletion);
            }
            catch (Exception e)
            {
                // Unwraps one level when the thrown exception wraps another.
                if (!aCancellationToken.IsCancellationRequested)
                    OnError(e.InnerException ?? e);
            }
        }

        /// <summary>
        /// Marshals to the watchable thread, is skipped after disposal, and passes GetBaseException
        /// so nested wrappers reach the handler unwrapped.
        /// </summary>
        private void OnError(Exception aException)
        {
            iWatchableThread.Schedule(() =>
            {
                iDisposeHandler.WhenNotDisposed(() =>
                {
                    if (iErrorAction != null)
                        iErrorAction(aException.GetBaseException());
                });
            });
        }

        /// <summary>
        /// Must run on the watchable thread. Disposing the handler first makes already-scheduled
        /// WhenNotDisposed work a no-op, then the pending request and favourites subscription are
        /// cancelled and released.
        /// </summary>
        public void Dispose()
        {
            iWatchableThread.Assert();
            iDisposeHandler.Dispose();
            if (iCancellationTokenSource != null)
            {
                iCancellationTokenSource.Cancel();
                iCancellationTokenSource = null;
            }
            if (iFavouritesWatcher != null)
            {
                iFavouritesWatcher.Dispose();
                iFavouritesWatcher = null;
            }
        }

        #endregion IMediaEndpointSession implementation
    }
}
