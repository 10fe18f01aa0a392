/*
 * Takes a sorted, in-memory copy of another watchable snapshot. The constructor blocks on a wait
 * handle until one Read of the whole source has been sorted with the comparer, or until
 * cancellation releases the wait. Read then serves slices of that stored list.
 */
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;

namespace CyreTro.MediaEndpoint.Support
{
    public class OrderedWatchableSnapshot : IWatchableSnapshot<IMediaDatum>
    {
        private List<IMediaDatum> contents;

        public OrderedWatchableSnapshot(IWatchableSnapshot<IMediaDatum> snapshot, IComparer<IMediaDatum> comparer, CancellationToken cancellationToken)
        {
            using (var waitHandle = new AutoResetEvent(false))
            {
                var isSnapshotEmpty = snapshot.Total == 0;
                // An empty source is never read; setting the handle lets the wait below return at
                // once.
                if (isSnapshotEmpty)
                {
                    contents = new List<IMediaDatum>(0);
                    waitHandle.Set();
                }
                else
                {
                    snapshot.Read(0, snapshot.Total, cancellationToken, aFragment =>
                    {
                        // A fragment arriving after cancellation is dropped.
                        if (!cancellationToken.IsCancellationRequested)
                        {
                            this.contents = aFragment.Data.OrderBy(t => t, comparer).ToList();
                            waitHandle.Set();
                        }
                    });
                }

                // Cancellation sets the handle so the wait ends; the registration is disposed once
                // waiting stops.
                using (isSnapshotEmpty ?
                    null :
                    (IDisposable)cancellationToken.Register(() => waitHandle.Set()))
                {
                    waitHandle.WaitOne();
                }
            }
        }

        public uint Total => (uint)contents.Count;

        public IEnumerable<uint> Alpha => null;

        public void Read(uint index, uint count, CancellationToken cancellationToken, Action<IWatchableFragment<IMediaDatum>> callback)
        {
            callback(new WatchableFragment<IMediaDatum>(index, contents.Skip((int)index).Take((int)count), t => t));
        }
    }
}
