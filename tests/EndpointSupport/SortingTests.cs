/*
 * Drives a ModifiableSnapshotAdapter through user sorting of three tracks and back to the source
 * order, with the adapter made and sorted on a TestThread. The adapter reports each new snapshot
 * through its first callback, which releases a semaphore, and the test waits on that before
 * reading the adapter's snapshot in chunks of two. Each wait takes one release, so every Sort that
 * changes the order must be matched by exactly one read of the titles.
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
    public class SortingTests
    {
        private readonly TagManager tags = new TagManager();

        /// <summary>
        /// Each track gets an id made from its title, the track type tag, and a title and a
        /// publication year to sort by.
        /// </summary>
        private IMediaDatum Track(string title, string published)
        {
            var datum = new MediaDatum("track/" + title, tags.Audio.Track);
            datum.Add(tags.Audio.Title, title);
            datum.Add(tags.Audio.Published, published);
            return datum;
        }

        [Fact]
        public async Task UserSortsAndReturnsToServerOrder()
        {
            using (var thread = new TestThread())
            {
                var tracks = new List<IMediaDatum> { Track("Moment's Notice", "2001"), Track("Blue Train", "1999"), Track("Locomotion", "2005") };
                var source = new WatchableSnapshot<IMediaDatum>(thread, new ListSnapshot<IMediaDatum>(tracks), x => x, e => { }, () => { });
                // A null sorter for the track tag stands for the source order; the keys are listed
                // in the order the adapter is expected to report them.
                var sortOptions = new Dictionary<ITag, SortingDelegate<IMediaDatum>>
                {
                    { tags.Audio.Track, null }, { tags.Audio.Title, ContentSorters.OrderByTrack }, { tags.Audio.Published, ContentSorters.OrderByDateReleased }
                };
                var changed = new SemaphoreSlim(0);
                ModifiableSnapshotAdapter adapter = null;
                Func<Task<string[]>> titles = async () =>
                {
                    Assert.True(await changed.WaitAsync(5000));
                    var items = await adapter.Snapshot.ReadChunked(2, CancellationToken.None);
                    return items.Select(d => d[tags.Audio.Title].Value).ToArray();
                };
                thread.Execute(() => adapter = new ModifiableSnapshotAdapter(() => changed.Release(), e => { }, source, thread, tags,
                    CancellationToken.None, new ChunkedLoadingPolicy<IMediaDatum>(2), sortOptions, tags.Audio.Track));

                Assert.Equal(new[] { "Moment's Notice", "Blue Train", "Locomotion" }, await titles());
                Assert.Equal(new[] { tags.Audio.Track, tags.Audio.Title, tags.Audio.Published }, adapter.AvailableSortingOptions);

                thread.Execute(() => Assert.True(adapter.Sort(tags.Audio.Published, CancellationToken.None)));
                // Sorting by publication puts the newest first: 2005, 2001, 1999.
                Assert.Equal(new[] { "Locomotion", "Moment's Notice", "Blue Train" }, await titles());

                // Asking again for the current sort returns false and releases nothing, so the
                // next wait is met by the title sort that follows.
                thread.Execute(() => Assert.False(adapter.Sort(tags.Audio.Published, CancellationToken.None)));
                thread.Execute(() => adapter.Sort(tags.Audio.Title, CancellationToken.None));
                Assert.Equal(new[] { "Blue Train", "Locomotion", "Moment's Notice" }, await titles());

                thread.Execute(() => adapter.Sort(tags.Audio.Track, CancellationToken.None));
                Assert.True(await changed.WaitAsync(5000));
                // Going back to the null sorter hands out the source snapshot object itself.
                Assert.Same(source, adapter.Snapshot);
            }
        }
    }
}
