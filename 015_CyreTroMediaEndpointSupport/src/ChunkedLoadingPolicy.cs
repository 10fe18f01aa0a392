/*
 * Provides three ways to load a snapshot's contents, all behind the same policy interface so
 * callers can swap them. Two policies only forward their stored settings to the snapshot's chunked
 * read methods: one passes a chunk size, the other also passes a thread, a parallel request limit
 * and an optional delay. The caching policy wraps any other policy, calls it until one load
 * succeeds, and then returns that stored result without calling it again.
 */
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.MediaEndpoint.Support
{
    public class ChunkedLoadingPolicy<TItem> : ISnapshotContentLoadingPolicy<TItem>
    {
        private readonly uint maxChunkSize;

        public ChunkedLoadingPolicy(uint maxChunkSize)
        {
            this.maxChunkSize = maxChunkSize;
        }

        public Task<IEnumerable<TItem>> LoadSnapshotContents(IWatchableSnapshot<TItem> snapshot, CancellationToken token)
        {
            return snapshot.ReadChunked<TItem>(maxChunkSize, token);
        }
    }

    public class ThrottledChunkedLoadingPolicy<TItem> : ISnapshotContentLoadingPolicy<TItem>
    {
        private readonly uint maxChunkSize;
        private readonly int maxParallelRequests;
        private readonly IWatchableThread thread;
        private readonly TimeSpan? delayBetweenRequests;

        public ThrottledChunkedLoadingPolicy(IWatchableThread thread, uint maxChunkSize, int maxParallelRequests,
            TimeSpan? delayBetweenRequests = null)
        {
            this.thread = thread;
            this.maxChunkSize = maxChunkSize;
            this.maxParallelRequests = maxParallelRequests;
            this.delayBetweenRequests = delayBetweenRequests;
        }

        public Task<IEnumerable<TItem>> LoadSnapshotContents(IWatchableSnapshot<TItem> snapshot, CancellationToken token)
        {
            return snapshot.ReadChunkedThrottled<TItem>(thread, maxChunkSize, maxParallelRequests, token,
                delayBetweenRequests);
        }
    }

    public class CachedItemLoadingPolicy<TItem> : ISnapshotContentLoadingPolicy<TItem>
    {
        private readonly ISnapshotContentLoadingPolicy<TItem> wrappedLoadingPolicy;
        /// <summary>
        /// Stays null until a wrapped load completes without fault or cancellation; after that it
        /// is returned for every call, whatever snapshot or token is passed.
        /// </summary>
        private IEnumerable<TItem> loadedItems;

        public CachedItemLoadingPolicy(ISnapshotContentLoadingPolicy<TItem> wrappedLoadingPolicy)
        {
            this.wrappedLoadingPolicy = wrappedLoadingPolicy;
        }

        public Task<IEnumerable<TItem>> LoadSnapshotContents(IWatchableSnapshot<TItem> snapshot, CancellationToken token)
        {
            // Once cached, the snapshot and token arguments are ignored, so a different snapshot
            // still gets the first snapshot's items.
            if (loadedItems != null)
            {
                return Task.FromResult(loadedItems);
            }

            // Calls made before the first load finishes each start their own wrapped load, and
            // whichever finishes last sets the cache.
            return wrappedLoadingPolicy.LoadSnapshotContents(snapshot, token)
                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        // Rethrowing the base exception makes the returned task fault with the
                        // wrapped load's own exception instead of a nested AggregateException.
                        throw t.Exception.GetBaseException();
                    }

                    loadedItems = t.Result;

                    return loadedItems;
                }, token, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }
    }
}
