/*
 * Walks a set of media items depth-first, expanding containers through an endpoint session and
 * gathering playable items until the policy's track limit is reached. Each public Collect overload
 * wraps its arguments in a Request, and DoCollect drives that request with a stack. Session
 * creation and expansion are scheduled onto the watchable thread and turned back into tasks
 * through TaskCompletionSource. The collector's own token is linked with each caller's token, so
 * disposing the collector cancels every collection still running. One session is created lazily
 * per collection and disposed on the watchable thread when the loop ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    public class TrackCollector : ITrackCollector, IDisposable
    {
        public TrackCollector(IWatchableThread thread, ITrackCollectorPolicy policy)
        {
            iThread = thread;
            iPolicy = policy;
            // The collector-wide source. Cancelling it in Dispose reaches running collections
            // because DoCollect links its token with each caller's token.
            iCollectorTokenSource = new CancellationTokenSource();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cancel comes before Dispose so that linked tokens in running collections see the
                // cancellation. Afterwards IsCancellationRequested stays true, so the guard in
                // Collect(Request) rejects any new call.
                iCollectorTokenSource.Cancel();
                iCollectorTokenSource.Dispose();
            }
        }

        /// <summary>
        /// Single-datum form: Request wraps the datum in a one-element array, and no progress
        /// callback is given.
        /// </summary>
        public Task<IEnumerable<IMediaDatum>> Collect(IProxyMediaEndpoint mediaEndpoint, IMediaDatum datum, CancellationToken token, string[] locale)
        {
            return Collect(new Request(iThread, iPolicy, mediaEndpoint, datum, token, locale, null));
        }

        public Task<IEnumerable<IMediaDatum>> Collect(IProxyMediaEndpoint mediaEndpoint, IMediaDatum datum, CancellationToken token, string[] locale, TrackCollectionProgressCallback progressCallback)
        {
            return Collect(new Request(iThread, iPolicy, mediaEndpoint, datum, token, locale, progressCallback));
        }

        public Task<IEnumerable<IMediaDatum>> Collect(IProxyMediaEndpoint mediaEndpoint, IEnumerable<IMediaDatum> datums, CancellationToken token, string[] locale)
        {
            return Collect(new Request(iThread, iPolicy, mediaEndpoint, datums, token, locale, null));
        }

        public Task<IEnumerable<IMediaDatum>> Collect(IProxyMediaEndpoint mediaEndpoint, IEnumerable<IMediaDatum> datums, CancellationToken token, string[] locale, TrackCollectionProgressCallback progressCallback)
        {
            return Collect(new Request(iThread, iPolicy, mediaEndpoint, datums, token, locale, progressCallback));
        }

        /// <summary>
        /// Every overload funnels into this method. It refuses work after disposal and asserts that
        /// a request and an endpoint are present.
        /// </summary>
        private Task<IEnumerable<IMediaDatum>> Collect(Request aRequest)
        {
            if (iCollectorTokenSource.IsCancellationRequested)
            {
                throw new InvalidOperationException("Collector has been disposed");
            }

            Do.Assert(aRequest != null, "No track collection request provided");
            Do.Assert(aRequest.Endpoint != null, "No endpoint provided as part of collection request");

            // The task is returned without awaiting, so the disposal check above throws straight
            // to the caller instead of faulting the returned task.
            return DoCollect(aRequest, iCollectorTokenSource.Token);
        }

        private static async Task<IEnumerable<IMediaDatum>> DoCollect(Request aRequest, CancellationToken aToken)
        {
            IMediaEndpointSession session = null;
            // The linked token is cancelled when either the caller's token or the collector's
            // token is cancelled. The finally block disposes it.
            CancellationTokenSource linkedSource = CancellationTokenSource.CreateLinkedTokenSource(aRequest.CancellationToken, aToken);
            CancellationToken cancellationToken = linkedSource.Token;

            try
            {
                // The list is preallocated to the track limit, the most it can hold when the loop
                // exits.
                List<IMediaDatum> collectedItems = new List<IMediaDatum>((int)aRequest.Policy.MaxTracks);
                // Datums is enumerated here for its count and again by PushRange. The doubled
                // count is only a starting capacity, and the stack grows as expansions push
                // children.
                Stack<IMediaDatum> pendingDatums = new Stack<IMediaDatum>(aRequest.Datums.Count() * 2);

                pendingDatums.PushRange(aRequest.Datums);

                // The loop stops when nothing is pending or the limit is met. With MaxTracks 100,
                // it exits right after the 100th add, even if containers are still stacked. Items
                // that are neither expandable nor playable are dropped.
                while ((pendingDatums.Count > 0) && (collectedItems.Count < aRequest.Policy.MaxTracks))
                {
                    // Check that we haven't been cancelled
                    cancellationToken.ThrowIfCancellationRequested();

                    // Get the top item off of the stack
                    IMediaDatum datum = pendingDatums.Pop();

                    // If the datum can be expanded, expand and add it's children to the stack.
                    if (aRequest.Policy.CanExpand(datum))
                    {
                        // The session is created only on the first expandable item. A request
                        // holding only playable items never opens one.
                        if (session == null)
                        {
                            session = await CreateEndpointSession(aRequest.Thread, aRequest.Endpoint, cancellationToken, aRequest.Locale);
                        }

                        IEnumerable<IMediaDatum> expandedDatums = await ExpandDatum(aRequest.Thread, session, datum, cancellationToken);
                        pendingDatums.PushRange(expandedDatums);
                    }

                    // Otherwise if the datum can be played, collect it.
                    else if (aRequest.Policy.CanPlay(datum))
                    {
                        collectedItems.Add(datum);
                    }

                    // Reports after every pop, including dropped items, passing the remaining
                    // pending count and the collected count.
                    aRequest.ProgressCallback?.Invoke(pendingDatums.Count, collectedItems.Count);
                }

                // The list is empty when no playable item was found.
                return collectedItems;
            }
            finally
            {
                if (session != null)
                {
                    // The session is disposed on the watchable thread, where it was created and
                    // used. This also runs when the loop exits through cancellation or an
                    // exception.
                    aRequest.Thread.Schedule(session.Dispose);
                }
                linkedSource.Dispose();
            }
        }

        /// <summary>
        /// Schedules session creation on the thread and completes the task from the endpoint's
        /// callback: cancelled if the token fired, faulted if no session came back, otherwise with
        /// the session.
        /// </summary>
        private static Task<IMediaEndpointSession> CreateEndpointSession(IWatchableThread aThread, IProxyMediaEndpoint aEndpoint, CancellationToken aToken, string[] aLocale)
        {
            var tcs = new TaskCompletionSource<IMediaEndpointSession>();
            aThread.Schedule(() =>
            {
                if (aToken.IsCancellationRequested)
                {
                    tcs.TrySetCanceled();
                    return;
                }
                aEndpoint.CreateSession("TrackCollector", sesh =>
                {
                    if (aToken.IsCancellationRequested)
                    {
                        tcs.TrySetCanceled();
                        // A session that arrives after cancellation is disposed here, since no
                        // caller will receive it.
                        sesh.Dispose();
                    }
                    else if (sesh == null)
                    {
                        tcs.TrySetException(new Exception("Failed to create endpoint session for track collection"));
                    }
                    else
                    {
                        tcs.TrySetResult(sesh);
                    }
                }, aLocale);
            });

            return tcs.Task;
        }

        /// <summary>
        /// The token registration cancels the task as soon as the token fires, even while a browse
        /// is still pending. The continuation disposes the registration once the task finishes in
        /// any state.
        /// </summary>
        private static Task<IEnumerable<IMediaDatum>> ExpandDatum(IWatchableThread aThread, IMediaEndpointSession aSession, IMediaDatum aDatum, CancellationToken aToken)
        {
            var tcs = new TaskCompletionSource<IEnumerable<IMediaDatum>>();
            CancellationTokenRegistration registration = aToken.Register(() => tcs.TrySetCanceled());
            tcs.Task.ContinueWith(_ => registration.Dispose(), TaskContinuationOptions.ExecuteSynchronously);
            aThread.Schedule(() =>
            {
                if (aToken.IsCancellationRequested)
                {
                    tcs.TrySetCanceled();
                    return;
                }

                // The session is shared across expansions, so each call replaces the Error handler
                // to fault only the current expansion's task.
                aSession.Error = (ex) =>
                {
                    tcs.TrySetException(ex);
                };

                // Once the browse completes, the session's snapshot is read in chunks of
                // kChunkSize. The task's result is the combined data of all chunks.
                aSession.Browse(aDatum, () =>
                {
                    if (aToken.IsCancellationRequested)
                    {
                        tcs.TrySetCanceled();
                        return;
                    }

                    if (aSession.Snapshot == null)
                    {
                        tcs.TrySetException(new Exception("Session browse returned NULL snapshot"));
                        return;
                    }

                    // Start reading the snapshot in chunks
                    ReadSnapshotChunked(aThread, aSession.Snapshot, kChunkSize, aToken, (aFragment) =>
                    {
                        tcs.TrySetResult(aFragment.Data);
                    });
                }, true);
            });

            return tcs.Task;
        }

        /// <summary>
        /// Issues reads for all chunks at once, waits for every read, flattens the results and
        /// delivers one fragment at index 0 on the thread. With a Total of 120 and a chunk size of
        /// 50, it reads (0,50), (50,50) and (100,20). With a Total of 0 it issues no reads, WhenAll
        /// completes at once, and the callback receives an empty array.
        /// </summary>
        private static void ReadSnapshotChunked(IWatchableThread aThread, IWatchableSnapshot<IMediaDatum> aSnapshot, uint aMaxChunkSize, CancellationToken aToken, Action<IWatchableFragment<IMediaDatum>> aCallback)
        {
            uint chunkIndex = 0;
            uint remainingSize = aSnapshot.Total;
            List<Task<IWatchableFragment<IMediaDatum>>> tasks = new List<Task<IWatchableFragment<IMediaDatum>>>();

            while (remainingSize > 0)
            {
                TaskCompletionSource<IWatchableFragment<IMediaDatum>> tcs = new TaskCompletionSource<IWatchableFragment<IMediaDatum>>();

                uint chunkSize = Math.Min(remainingSize, aMaxChunkSize);

                aSnapshot.Read(chunkIndex, chunkSize, aToken, (frag) =>
                {
                    // A chunk's task is completed only by a fragment whose entries are all
                    // non-null.
                    if (!(frag.Data.Any(x => x == null)))
                    {
                        tcs.SetResult(frag);
                    }
                });

                tasks.Add(tcs.Task);
                chunkIndex += chunkSize;
                remainingSize -= chunkSize;
            }

            // Continue processing when all fragments are complete
            Task.WhenAll(tasks).ContinueWith(_ =>
            {
                // Results are taken in the order of the tasks list, so snapshot order is kept
                // whatever order the reads finish in.
                IMediaDatum[] contents = tasks.SelectMany(x => x.Result.Data).ToArray();
                aThread.Schedule(() => { aCallback(new WatchableFragment<IMediaDatum>(0, contents)); });
            }, aToken);
        }

        /// <summary>
        /// An immutable bundle of the per-call inputs that DoCollect and its helpers read.
        /// </summary>
        private class Request
        {
            public Request(IWatchableThread aThread, ITrackCollectorPolicy aPolicy, IProxyMediaEndpoint aEndpoint, IMediaDatum aDatum, CancellationToken aCancellationToken, string[] aLocale, TrackCollectionProgressCallback aProgress) : this(aThread, aPolicy, aEndpoint, new IMediaDatum[] { aDatum }, aCancellationToken, aLocale, aProgress)
            {
            }

            public Request(IWatchableThread aThread, ITrackCollectorPolicy aPolicy, IProxyMediaEndpoint aEndpoint, IEnumerable<IMediaDatum> aDatums, CancellationToken aCancellationToken, string[] aLocale, TrackCollectionProgressCallback aProgress)
            {
                Thread = aThread;
                Policy = aPolicy;
                Endpoint = aEndpoint;
                Datums = aDatums;
                CancellationToken = aCancellationToken;
                Locale = aLocale;
                ProgressCallback = aProgress;
            }

            public IWatchableThread Thread { get; }
            public CancellationToken CancellationToken { get; }
            public IEnumerable<IMediaDatum> Datums { get; }
            public ITrackCollectorPolicy Policy { get; }
            public IProxyMediaEndpoint Endpoint { get; }
            public string[] Locale { get; }
            public TrackCollectionProgressCallback ProgressCallback { get; }
        }

        /// <summary>
        /// The largest number of items requested by one snapshot read.
        /// </summary>
        private const uint kChunkSize = 50;
        private readonly IWatchableThread iThread;
        private readonly ITrackCollectorPolicy iPolicy;
        private readonly CancellationTokenSource iCollectorTokenSource;
    }
}
