using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// Reads a whole snapshot in chunks and gives its items in order.
    /// </summary>
    public static class SnapshotExtensions
    {
        /// <summary>
        /// All chunks are asked for at once. A read error faults the task; a change of the snapshot during the
        /// read faults it with SnapshotModifiedException.
        /// </summary>
        public static Task<IEnumerable<T>> ReadChunked<T>(this ISnapshot<T> snapshot, uint chunkSize, CancellationToken token)
        {
            return ReadAll<T>(snapshot.Total, chunkSize, int.MaxValue, null, token, (index, count, done, failed) =>
                snapshot.Read(index, count, token, f => done(f.Data), failed, () => failed(new SnapshotModifiedException())));
        }

        /// <summary>
        /// All chunks are asked for at once, from the calling (watchable) thread.
        /// </summary>
        public static Task<IEnumerable<T>> ReadChunked<T>(this IWatchableSnapshot<T> snapshot, uint chunkSize, CancellationToken token)
        {
            return ReadAll<T>(snapshot.Total, chunkSize, int.MaxValue, null, token, (index, count, done, failed) =>
                snapshot.Read(index, count, token, f => done(f.Data)));
        }

        public static Task<IEnumerable<T>> ReadChunkedThrottled<T>(this IWatchableSnapshot<T> snapshot, IWatchableThread thread,
            uint chunkSize, int maxParallelRequests, CancellationToken token, TimeSpan? delayBetweenRequests = null)
        {
            return snapshot.ReadChunkedThrottled(thread, chunkSize, maxParallelRequests, snapshot.Total, token, delayBetweenRequests);
        }

        /// <summary>
        /// Reads the first numberToRead items (at most Total) on the given thread, with at most maxParallelRequests
        /// chunks in flight and the given pause before each request after the first.
        /// </summary>
        public static Task<IEnumerable<T>> ReadChunkedThrottled<T>(this IWatchableSnapshot<T> snapshot, IWatchableThread thread,
            uint chunkSize, int maxParallelRequests, uint numberToRead, CancellationToken token, TimeSpan? delayBetweenRequests = null)
        {
            return ReadAll<T>(Math.Min(numberToRead, snapshot.Total), chunkSize, maxParallelRequests, delayBetweenRequests, token,
                (index, count, done, failed) => thread.Schedule(() => snapshot.Read(index, count, token, f => done(f.Data))));
        }

        private static async Task<IEnumerable<T>> ReadAll<T>(uint total, uint chunkSize, int maxParallelRequests, TimeSpan? delay,
            CancellationToken token, Action<uint, uint, Action<IEnumerable<T>>, Action<Exception>> read)
        {
            var chunks = new List<TaskCompletionSource<IEnumerable<T>>>();
            // Not disposed: a late chunk may still release its slot after the read has ended.
            var slots = new SemaphoreSlim(maxParallelRequests);
            using (token.Register(() => { lock (chunks) { chunks.ForEach(c => c.TrySetCanceled()); } }))
            {
                for (uint index = 0; index < total; index += chunkSize)
                {
                    await slots.WaitAsync(token);
                    if (delay.HasValue && index > 0)
                    {
                        await Task.Delay(delay.Value, token);
                    }

                    var chunk = new TaskCompletionSource<IEnumerable<T>>(TaskCreationOptions.RunContinuationsAsynchronously);
                    lock (chunks)
                    {
                        chunks.Add(chunk);
                    }
                    read(index, Math.Min(chunkSize, total - index),
                        data => { if (chunk.TrySetResult(data.ToList())) slots.Release(); },
                        e => { if (chunk.TrySetException(e)) slots.Release(); });
                }

                var parts = await Task.WhenAll(chunks.Select(c => c.Task).ToList());
                return parts.SelectMany(p => p).ToList();
            }
        }
    }
}
