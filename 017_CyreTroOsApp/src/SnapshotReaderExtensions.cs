/*
 * Wraps a watchable snapshot in a reader whose Read returns at once. The snapshot read runs on a
 * pool task, and each fragment or error is delivered on the given watchable thread. Dispose stops
 * delivery of anything not yet handed over, without stopping reads already running.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>Creates an ISnapshotReader over a watchable snapshot; reads run off the calling thread and report through the given thread.</summary>
    public static class SnapshotReaderExtensions
    {
        public static ISnapshotReader<T> CreateReader<T>(this IWatchableSnapshot<T> aSnapshot, Action<Exception> aErrorCallback)
        {
            return new Reader<T>(aSnapshot, aErrorCallback);
        }

        private sealed class Reader<T> : ISnapshotReader<T>
        {
            private readonly IWatchableSnapshot<T> iSnapshot;
            private readonly Action<Exception> iErrorCallback;
            private readonly CancellationTokenSource iDisposed = new CancellationTokenSource();

            public Reader(IWatchableSnapshot<T> aSnapshot, Action<Exception> aErrorCallback)
            {
                iSnapshot = aSnapshot;
                iErrorCallback = aErrorCallback;
            }

            public uint Total => iSnapshot.Total;

            public void Read(IWatchableThread aThread, uint aIndex, uint aCount, Action<IWatchableFragment<T>> aCallback)
            {
                Read(aThread, aIndex, aCount, CancellationToken.None, aCallback);
            }

            public void Read(IWatchableThread aThread, uint aIndex, uint aCount, CancellationToken aCancellationToken, Action<IWatchableFragment<T>> aCallback)
            {
                // The disposal token is checked when each scheduled callback runs on aThread, not
                // when it is queued, so a fragment or error that arrives after Dispose is dropped.
                var token = iDisposed.Token;
                Task.Run(() =>
                {
                    try
                    {
                        // aCancellationToken goes only to the snapshot read; it does not stop a
                        // fragment that is already scheduled.
                        iSnapshot.Read(aIndex, aCount, aCancellationToken, f => aThread.Schedule(() => { if (!token.IsCancellationRequested) aCallback(f); }));
                    }
                    catch (Exception e)
                    {
                        // Only exceptions thrown out of iSnapshot.Read on the pool thread reach
                        // here; with no error callback the exception is dropped.
                        aThread.Schedule(() => { if (!token.IsCancellationRequested) iErrorCallback?.Invoke(e); });
                    }
                });
            }

            public void Dispose()
            {
                iDisposed.Cancel();
            }
        }
    }
}
