/*
 * Reads the first items of a watchable snapshot in fixed-size chunks, scheduling each chunk's Read
 * on the given thread and turning its callback into a task, then joins the fragments in index
 * order into one list. Cancelling the token ends the combined task early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace bravarex.Core.Support
{
    internal static class SnapshotExtensions
    {
        public const uint kDefaultChunkSize = 100;

        public static Task<IEnumerable<T>> ReadChunked<T>(
            this IWatchableSnapshot<T> snapshot,
            IWatchableThread thread,
            uint numberToRead,
            CancellationToken cancellationToken)
        {
            return ReadChunked<T>(snapshot, thread, numberToRead, cancellationToken, kDefaultChunkSize);
        }

        public static Task<IEnumerable<T>> ReadChunked<T>(
            this IWatchableSnapshot<T> snapshot,
            IWatchableThread thread,
            uint numberToRead,
            CancellationToken cancellationToken,
            uint chunkSize)
        {
            uint startIndex = 0;
            // Capped at Total: asking for 250 of 230 with chunk size 100 reads 0–99, 100–199 and
            // 200–229.
            uint numToFetch = Math.Min(numberToRead, snapshot.Total);

            if (numToFetch == 0)
            {
                return Task.FromResult(Enumerable.Empty<T>());
            }

            // Capacity is only a hint, 230 / 100 giving 2 for three chunks; a chunkSize of 0
            // throws DivideByZeroException here.
            var readingTasks = new List<Task<IWatchableFragment<T>>>((int) (numToFetch / chunkSize));

            while (numToFetch > 0)
            {
                var tcs = new TaskCompletionSource<IWatchableFragment<T>>();

                uint actualChunkSize = Math.Min(numToFetch, chunkSize);
                // Copied so each scheduled lambda keeps its own start index, not the captured
                // startIndex that the loop keeps advancing.
                uint indexToRead = startIndex;
                thread.Schedule(() =>
                {
                    snapshot.Read(indexToRead, actualChunkSize, cancellationToken, frag => tcs.TrySetResult(frag));
                });
                // Cancelling moves any still-pending chunk to Canceled; TrySet lets this and a
                // late Read callback race without throwing.
                cancellationToken.Register(() => tcs.TrySetCanceled());

                readingTasks.Add(tcs.Task);

                startIndex += actualChunkSize;
                numToFetch -= actualChunkSize;
            }

            // Task.Delay(-1, token) never ends on its own, so WhenAny finishes when all reads
            // finish or the token is cancelled. The continuation also takes the token, so after
            // cancellation it is skipped and the task ends Canceled.
            return Task.WhenAny(
                Task.Delay(-1, cancellationToken),
                Task.WhenAll(readingTasks))
                .ContinueWith<IEnumerable<T>>(_ => readingTasks.SelectMany(x => x.Result.Data).ToList(),
                    cancellationToken);
        }
    }
}
