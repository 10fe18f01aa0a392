using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// Presents a service snapshot as media datums: reads go to the snapshot, and its fragments, errors and
    /// change signals come back on the watchable thread, items converted by the factory there.
    /// </summary>
    public class WatchableSnapshot<T> : IWatchableSnapshot<IMediaDatum>
    {
        private readonly IWatchableThread thread;
        private readonly ISnapshot<T> snapshot;
        private readonly Func<T, IMediaDatum> factory;
        private readonly Action<Exception> onError;
        private readonly Action onModified;

        public WatchableSnapshot(IWatchableThread thread, ISnapshot<T> snapshot, Func<T, IMediaDatum> factory,
            Action<Exception> onError, Action onModified)
        {
            this.thread = thread;
            this.snapshot = snapshot;
            this.factory = factory;
            this.onError = onError;
            this.onModified = onModified;
        }

        public uint Total => snapshot.Total;

        public IEnumerable<uint> Alpha => null;

        /// <summary>
        /// Nothing is delivered for a read whose token was cancelled by the time its answer arrives.
        /// </summary>
        public void Read(uint index, uint count, CancellationToken token, Action<IWatchableFragment<IMediaDatum>> callback)
        {
            snapshot.Read(index, count, token,
                fragment => thread.Schedule(() =>
                {
                    if (!token.IsCancellationRequested)
                    {
                        callback(new WatchableFragment<IMediaDatum>(fragment.Index, fragment.Data.Select(factory).ToList()));
                    }
                }),
                e => thread.Schedule(() =>
                {
                    if (!token.IsCancellationRequested)
                    {
                        onError(e);
                    }
                }),
                () => thread.Schedule(onModified));
        }
    }
}
