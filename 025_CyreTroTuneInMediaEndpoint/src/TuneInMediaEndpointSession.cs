/*
 * Serves one browsing session over a TuneIn client. Browse and Match start requests and publish
 * each result as a watchable snapshot of media datums, which callers read through Snapshot. Every
 * new Browse or Match cancels the request before it through a linked token source, so only the
 * latest one can deliver. CreateSnapshot fetches data, wraps it with a datum factory on the
 * watchable thread, and refetches once when that snapshot reports a change. Errors travel through
 * OnError to the Error action on the watchable thread. Sorting, filtering, linking, listing and
 * free search all throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.TuneIn.MediaEndpoint
{
    internal class TuneInMediaEndpointSession : IMediaEndpointSession, IDisposable
    {
        private readonly ITagManager tagManager;
        private readonly IWatchableThread watchableThread;
        private readonly TuneInClient client;
        private readonly TuneInMediaDatumFactory datumFactory;
        private readonly DisposeHandler disposeHandler;
        private readonly CancellationToken cancellationToken;
        /// <summary>
        /// An already completed task holding an empty body list, reused wherever a request has
        /// nothing to fetch.
        /// </summary>
        private readonly Task<ISnapshot<IBody>> emptyResultTask;
        /// <summary>
        /// Maps each searchable tag to a client search method. Match gives any other tag an empty
        /// result.
        /// </summary>
        private readonly Dictionary<ITag, Func<string, CancellationToken, Task<ISnapshot<IBody>>>> searchSwitch;
        private Action<Exception> iErrorAction;
        private IWatchableSnapshot<IMediaDatum> iSnapshot;
        /// <summary>
        /// Token source for the request in flight. Each Browse or Match replaces it, and Dispose
        /// cancels it.
        /// </summary>
        private CancellationTokenSource iCancellationTokenSource;

        public TuneInMediaEndpointSession(ITagManager tagManager, IWatchableThread watchableThread, TuneInClient client, string[] locale, CancellationToken cancellationToken, TuneInMediaDatumFactory datumFactory)
        {
            this.tagManager = tagManager;
            this.watchableThread = watchableThread;
            this.client = client;
            disposeHandler = new DisposeHandler();
            this.cancellationToken = cancellationToken;
            this.datumFactory = datumFactory;
            emptyResultTask = Task.FromResult<ISnapshot<IBody>>(new ListSnapshot<IBody>(new IBody[0]));
            searchSwitch = new Dictionary<ITag, Func<string, CancellationToken, Task<ISnapshot<IBody>>>>
            {
                { this.tagManager.Radio.Station, this.client.SearchStations },
                { this.tagManager.Radio.Show, this.client.SearchShows },
                { this.tagManager.Audio.Artist, this.client.SearchByArtist }
            };
        }

        public IReadOnlyList<EMediaEndpointSessionCapabilities> Capabilities { get; private set; } = Array.Empty<EMediaEndpointSessionCapabilities>();

        public IReadOnlyList<ITag> SortingOptions { get; private set; } = Array.Empty<ITag>();

        public int MaxItemCountForSortingAndFiltering
        {
            get { return 0; }
        }

        public bool Sort(ITag tag)
        {
            throw new InvalidOperationException("Sorting is not available on this session");
        }

        public bool Filter(string query)
        {
            throw new InvalidOperationException("Filtering is not available on this session");
        }

        /// <summary>
        /// Must be called on the watchable thread. A null datum loads the home list. Otherwise the
        /// datum's query hints choose the strategy in this order: a link-only or key hint, then id,
        /// then link, and finally an empty list.
        /// </summary>
        public void Browse(IMediaDatum datum, Action callback, bool fromTrackCollector = false)
        {
            watchableThread.Assert();
            if (iCancellationTokenSource != null)
            {
                iCancellationTokenSource.Cancel();
            }
            // Linked to the session token, so cancelling the session also stops this request.
            iCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            CancellationToken token = iCancellationTokenSource.Token;

            // Runs on the thread pool. If the token is already cancelled, Task.Run never starts
            // the body.
            Task.Run(() =>
            {
                if (datum == null)
                {
                    CreateSnapshot<IBody>(() => client.BrowseHome(token), item => datumFactory.CreateContainer(null, item), token, CreateSnapshotCallback(callback), true);
                    return;
                }

                // Throws here when the Id is not an absolute URI or the link is not Base64, and in
                // that case no snapshot or callback follows.
                DatumBrowseHints hints = new DatumBrowseHints(datum);
                if (hints.Available)
                {
                    if (hints.HasHint)
                    {
                        // Any other hint value falls through to the id and link checks below.
                        switch (hints.Hint)
                        {
                            case "link-only":
                                BrowseWithLink(datum, hints, token, callback);
                                return;
                            case "key":
                                BrowseWithKey(datum, hints, token, callback);
                                return;
                        }
                    }
                    // BrowseWithId returns false for an id that is neither a station nor a show,
                    // which lets a link be tried next.
                    if (hints.HasId && BrowseWithId(datum, hints, token, callback))
                    {
                        return;
                    }
                    if (hints.HasLink)
                    {
                        BrowseWithLink(datum, hints, token, callback);
                        return;
                    }
                }

                // Reached when nothing usable is present, for example a datum with only a hint, or
                // with an unrecognised id and no link. The callback still runs, with an empty
                // snapshot.
                CreateSnapshot<IBody>(() => emptyResultTask, item => datumFactory.CreateContainer(null, item), token, CreateSnapshotCallback(callback), true);
            }, token);
        }

        /// <summary>
        /// The two home keys browse the link as a child list, and any other key sends both link and
        /// key to the client. Link is null when the datum had no link parameter. Both paths yield
        /// IChild items.
        /// </summary>
        private bool BrowseWithKey(IMediaDatum datum, DatumBrowseHints browseInfo, CancellationToken token, Action callback)
        {
            string key = browseInfo.Key;
            string link = browseInfo.Link;
            bool handled = false;
            if (key == "kHomePopular" || key == "kHomeBest")
            {
                CreateSnapshot<IChild>(() => client.BrowseIntoChild(link, token), item => CreateFunction(datum, item), token, CreateSnapshotCallback(callback), true);
                handled = true;
            }
            else
            {
                CreateSnapshot<IChild>(() => client.BrowseWithKey(link, key, token), item => CreateFunction(datum, item), token, CreateSnapshotCallback(callback), true);
                handled = true;
            }
            return handled;
        }

        /// <summary>
        /// A station id is reported as an error and still counts as handled. A show id fetches the
        /// program description, attaches the first program to the datum and lists its topics. Any
        /// other id returns false without starting a request.
        /// </summary>
        private bool BrowseWithId(IMediaDatum datum, DatumBrowseHints browseInfo, CancellationToken token, Action callback)
        {
            string id = browseInfo.Id;
            bool handled = false;
            if (Extensions.IsStation(id))
            {
                OnError(new Exception("Tried to browse into a Radio station!"));
                return true;
            }
            if (Extensions.IsShow(id))
            {
                Task<IProgramRoot> programTask = client.DescribeProgram(id, token);
                // Runs only on success. An empty program body is reported as an error, and then
                // the callback is not invoked.
                programTask.ContinueWith((Task<IProgramRoot> t) =>
                {
                    if (t.Result.Body.Count() > 0)
                    {
                        Program program = t.Result.Body[0];
                        datumFactory.AddToProgram(datum, program);
                        CreateSnapshot<ITopic>(() => program.GetTopics(), item => datumFactory.CreateTopic(datum, item), token, CreateSnapshotCallback(callback), true);
                        return;
                    }
                    OnError(new Exception("Failed to fetch program information"));
                }, token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
                // Faults go straight to OnError. A cancelled token or a cancelled task triggers
                // neither continuation.
                programTask.ContinueWith((Task<IProgramRoot> t) =>
                {
                    OnError(t.Exception.GetBaseException());
                }, token, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
                handled = true;
            }
            return handled;
        }

        private void BrowseWithLink(IMediaDatum datum, DatumBrowseHints browseInfo, CancellationToken token, Action callback)
        {
            CreateSnapshot<IBody>(() => client.BrowseIntoBody(browseInfo.Link, token), item => CreateFunction(datum, item), token, CreateSnapshotCallback(callback), true);
        }

        /// <summary>
        /// An item whose Id is a station or show becomes a playable radio object. Everything else,
        /// including an item with a null Id, becomes a browsable container under datum.
        /// </summary>
        private IMediaDatum CreateFunction(IMediaDatum datum, IBody item)
        {
            if (item.Id == null || !Extensions.IsStationOrShow(item))
            {
                return datumFactory.CreateContainer(datum, item);
            }
            return datumFactory.CreateRadioObject(datum, item);
        }

        /// <summary>
        /// Applies the same rule to child items coming from key browsing.
        /// </summary>
        private IMediaDatum CreateFunction(IMediaDatum datum, IChild item)
        {
            if (item.Id == null || !Extensions.IsStationOrShow(item))
            {
                return datumFactory.CreateContainer(datum, item);
            }
            return datumFactory.CreateRadioObject(datum, item);
        }

        /// <summary>
        /// Write-only. Leaving it null means errors are dropped, because OnError uses a
        /// null-conditional invoke.
        /// </summary>
        public Action<Exception> Error
        {
            set { iErrorAction = value; }
        }

        public void Link(ITag aTag, string aValue, Action aAction)
        {
            throw new NotSupportedException("Linking is not available on this session");
        }

        public void List(ITag aTag, Action aAction)
        {
            throw new NotSupportedException("Listing is not available on this session");
        }

        /// <summary>
        /// Uses the same cancel-and-replace step as Browse, but starts the search on the calling
        /// thread instead of the thread pool.
        /// </summary>
        public void Match(ITag tag, string value, Action callback)
        {
            watchableThread.Assert();
            if (iCancellationTokenSource != null)
            {
                iCancellationTokenSource.Cancel();
            }
            iCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            CancellationToken token = iCancellationTokenSource.Token;

            // The two listed values, and any tag missing from searchSwitch, get an empty result,
            // so the callback still runs.
            if (value == "aa1" || value == "aa2" || !searchSwitch.ContainsKey(tag))
            {
                CreateSnapshot<IBody>(() => emptyResultTask, item => datumFactory.CreateSearchResult(null, item), token, CreateSnapshotCallback(callback), true);
                return;
            }

            // For example, the Radio.Station tag with value v calls client.SearchStations(v,
            // token), and each result becomes a search-result datum with no parent.
            CreateSnapshot<IBody>(() => searchSwitch[tag](value, token), item => datumFactory.CreateSearchResult(null, item), token, CreateSnapshotCallback(callback), true);
        }

        public void Search(string aValue, Action aAction)
        {
            throw new NotSupportedException("Searching is not available on this session");
        }

        /// <summary>
        /// Stores the snapshot before calling aCallback, so Snapshot already returns the new result
        /// when the caller is notified.
        /// </summary>
        private Action<IWatchableSnapshot<IMediaDatum>> CreateSnapshotCallback(Action aCallback)
        {
            return (IWatchableSnapshot<IMediaDatum> aSnapshot) =>
            {
                watchableThread.Assert();
                iSnapshot = aSnapshot;
                aCallback();
            };
        }

        /// <summary>
        /// aRetryOnChanged allows a single refetch. The first snapshot's change notification
        /// schedules retry, which calls CreateSnapshot again with false, so the replacement
        /// snapshot never refetches on its own.
        /// </summary>
        private void CreateSnapshot<T>(Func<Task<ISnapshot<T>>> aSnapshotFn, Func<T, IMediaDatum> aFactoryFn, CancellationToken aCancellationToken, Action<IWatchableSnapshot<IMediaDatum>> aCallback, bool aRetryOnChanged = true)
        {
            Action retry = () =>
            {
                if (!aCancellationToken.IsCancellationRequested)
                {
                    CreateSnapshot<T>(aSnapshotFn, aFactoryFn, aCancellationToken, aCallback, false);
                }
            };
            Action onChanged = () =>
            {
                if (aRetryOnChanged)
                {
                    watchableThread.Schedule(retry);
                }
            };

            // The fetch function runs on the caller's thread. Only the continuation moves to the
            // watchable thread.
            Task<ISnapshot<T>> snapshotTask = aSnapshotFn();
            snapshotTask.ContinueWith((Task<ISnapshot<T>> aTask) =>
            {
                watchableThread.Schedule(() =>
                {
                    if (aCancellationToken.IsCancellationRequested)
                    {
                        return;
                    }
                    // A null result produces no snapshot and no callback.
                    if (aTask.Result != null)
                    {
                        aCallback(new WatchableSnapshot<T>(watchableThread, aTask.Result, aFactoryFn, OnError, onChanged));
                    }
                });
            }, aCancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
            // This continuation takes no token, so it also sees faults after cancellation; the
            // check below keeps those from being reported. A cancelled fetch fails the IsFaulted
            // test and is dropped silently.
            snapshotTask.ContinueWith((Task<ISnapshot<T>> t) =>
            {
                if (t.IsFaulted)
                {
                    AggregateException exception = t.Exception;
                    if (!aCancellationToken.IsCancellationRequested)
                    {
                        OnError(exception.InnerException);
                    }
                }
            }, TaskContinuationOptions.NotOnRanToCompletion);
        }

        /// <summary>
        /// Unwraps to the base exception and delivers it on the watchable thread. It is dropped if
        /// the session is disposed by the time it runs.
        /// </summary>
        private void OnError(Exception aException)
        {
            watchableThread.Schedule(() =>
            {
                disposeHandler.WhenNotDisposed(() =>
                {
                    iErrorAction?.Invoke(aException.GetBaseException());
                });
            });
        }

        /// <summary>
        /// Read under the dispose handler's lock. It stays null until the first result arrives.
        /// </summary>
        public IWatchableSnapshot<IMediaDatum> Snapshot
        {
            get
            {
                using (disposeHandler.Lock())
                {
                    return iSnapshot;
                }
            }
        }

        /// <summary>
        /// Must run on the watchable thread. It marks the session disposed first, so pending errors
        /// are dropped, then cancels the current request so scheduled snapshot deliveries return
        /// early.
        /// </summary>
        public void Dispose()
        {
            watchableThread.Assert();
            disposeHandler.Dispose();
            if (iCancellationTokenSource != null)
            {
                iCancellationTokenSource.Cancel();
                iCancellationTokenSource.Dispose();
                iCancellationTokenSource = null;
            }
        }
    }
}
