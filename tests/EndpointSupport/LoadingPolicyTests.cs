/*
 * Checks how snapshot contents are loaded in chunks: plain chunked loading, loading that caps how
 * many reads run at once, chunked reads of list snapshots and of a snapshot that changes, and a
 * cache that keeps its first load. NumberSnapshot serves the integers 0 to Total-1, records every
 * read it is asked for and counts the reads still pending. Tests can therefore check both the
 * items returned and how the policy split and overlapped its reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using Xunit;

namespace Tests.EndpointSupport
{
    public class LoadingPolicyTests
    {
        /// <summary>A watchable snapshot of 0..total-1 that answers each read later, on the pool.</summary>
        private class NumberSnapshot : IWatchableSnapshot<int>
        {
            public readonly List<(uint, uint)> Reads = new List<(uint, uint)>();
            public int InFlight, MaxInFlight;
            public NumberSnapshot(uint total) { Total = total; }
            public uint Total { get; }
            public IEnumerable<uint> Alpha => null;
            public void Read(uint aIndex, uint aCount, CancellationToken aToken, Action<IWatchableFragment<int>> aCallback)
            {
                lock (Reads) { Reads.Add((aIndex, aCount)); MaxInFlight = Math.Max(MaxInFlight, ++InFlight); }
                // Chunks starting at 0, 100 and 200 answer after 30, 20 and 10 ms, so later chunks
                // come back first and the policy must put results back in index order itself.
                Task.Delay(10 * (int)(3 - aIndex / 100 % 3)).ContinueWith(_ =>
                {
                    // The count drops before the callback runs, so a read started from inside the
                    // callback is not counted as overlapping the one that just finished.
                    lock (Reads) InFlight--;
                    aCallback(new WatchableFragment<int>(aIndex, Enumerable.Range((int)aIndex, (int)aCount)));
                });
            }
        }

        [Fact]
        public async Task ChunkedPolicyLoadsWholeSnapshotInOrder()
        {
            var snapshot = new NumberSnapshot(250);

            var items = await new ChunkedLoadingPolicy<int>(100).LoadSnapshotContents(snapshot, CancellationToken.None);

            Assert.Equal(Enumerable.Range(0, 250), items);
            // 250 items in chunks of 100 give two full reads and a last one of 50; sorting by
            // start index makes the check independent of the order the reads were issued.
            Assert.Equal(new[] { (0u, 100u), (100u, 100u), (200u, 50u) }, snapshot.Reads.OrderBy(r => r.Item1));
        }

        [Fact]
        public async Task ThrottledPolicyKeepsRequestsWithinLimit()
        {
            using (var thread = new TestThread())
            {
                var snapshot = new NumberSnapshot(500);

                var items = await new ThrottledChunkedLoadingPolicy<int>(thread, 100, 2, TimeSpan.FromMilliseconds(5)).LoadSnapshotContents(snapshot, CancellationToken.None);

                Assert.Equal(Enumerable.Range(0, 500), items);
                // Five chunks with a limit of 2 must reach exactly two reads at once: more would
                // break the limit, and fewer would mean the reads ran one by one.
                Assert.Equal(2, snapshot.MaxInFlight);
            }
        }

        [Fact]
        public async Task ServiceSnapshotIsReadInChunks()
        {
            var playlists = Enumerable.Range(0, 230).Select(i => "playlist " + i).ToList();

            var items = await new ListSnapshot<string>(playlists).ReadChunked(100, CancellationToken.None);

            Assert.Equal(playlists, items);
        }

        [Fact]
        public async Task ReadOfSnapshotThatChangesFails()
        {
            var snapshot = new Snapshot<string, string>(10, (index, count, token, fragment, error, modified) => modified());

            await Assert.ThrowsAsync<SnapshotModifiedException>(() => snapshot.ReadChunked(5, CancellationToken.None));
        }

        [Fact]
        public async Task CachedPolicyLoadsOnce()
        {
            var snapshot = new NumberSnapshot(30);
            var policy = new CachedItemLoadingPolicy<int>(new ChunkedLoadingPolicy<int>(10));

            await policy.LoadSnapshotContents(snapshot, CancellationToken.None);
            // The second load is given a 5-item snapshot yet returns the 30 cached items, and the
            // first snapshot saw only its three reads of 10.
            var again = await policy.LoadSnapshotContents(new NumberSnapshot(5), CancellationToken.None);

            Assert.Equal(30, again.Count());
            Assert.Equal(3, snapshot.Reads.Count);
        }
    }
}
