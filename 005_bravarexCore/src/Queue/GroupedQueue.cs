/*
 * Turns a sequence of media presets into a flat, fixed list of queue items, where runs of
 * consecutive presets from the same album share a header. The constructor builds a key for each
 * preset with GetUniqueAlbum. The adjacent GroupBy splits the input into runs of equal keys, and
 * ProcessGroup expands each run into queue items. The result is materialised once into a list, so
 * Total and Read page over the same snapshot however often they are called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JetBrains.Annotations;
using CyreTro.Os.App;

namespace bravarex.Core.Queue
{
    public class GroupedQueue : IWatchableSnapshot<IQueueItem> 
    {
        private readonly IEnumerable<IQueueItem> groupedPresets;
        private readonly ITagManager tagManager;
        
        public GroupedQueue([NotNull] IEnumerable<IMediaPreset> presets)
        {
            tagManager = new TagManager();
            
            //grouping is based on album title. Collection of presets must be contiguous for Albums. 
            // {album1, album1, album1, album2, album3, album3}
            // If the Albums repeat {album1, album2, album1, album2} we want to group them in 
            // the track list independent of each other.
            var groups = presets.WithAdjacentGrouping().GroupBy(preset => GetUniqueAlbum(preset, tagManager));
            
            // ToList enumerates the presets exactly once, here, so later changes to the source
            // sequence do not show up in this queue.
            groupedPresets = groups.SelectMany(ProcessGroup).ToList();
        }
        /// <summary>
        /// Counts headers as well as tracks, so two runs of 3 tracks and 1 track give 3 + 1 + 1 = 5
        /// items.
        /// </summary>
        public uint Total => (uint)groupedPresets.Count();
        public IEnumerable<uint>? Alpha => null;
        
        public void Read(uint aIndex, uint aCount, CancellationToken aCancellationToken, Action<IWatchableFragment<IQueueItem>> aCallback)
        {
            // The requested window must lie inside the list, e.g. with Total 5 a call with index 3
            // and count 2 is accepted and index 4 with count 2 is not.
            Do.Assert(aIndex + aCount <= Total);
            
            // The callback runs synchronously on the caller's thread with one fragment whose start
            // is aIndex, and the cancellation token is not consulted.
            aCallback(
                new WatchableFragment<IQueueItem>(
                    aIndex, 
                    groupedPresets.Skip((int)aIndex).Take((int)aCount)));
        }
        
        /// <summary>
        /// A run of one preset becomes a lone single-track item with no header. A run of n &gt; 1
        /// presets becomes a header followed by n grouped tracks, each holding a reference to that
        /// header.
        /// </summary>
        private static IEnumerable<IQueueItem> ProcessGroup(IIndexedGrouping<string, IMediaPreset> groupedItems)
        {
            var firstItem = groupedItems.First();
            var trackCount = groupedItems.Count();
            // if we only have one track, we don't want to create a group header
            if (trackCount == 1)
            {
                yield return new QueueItemSingleTrack(firstItem);
            }
            else
            {
                // The range is 1-based and covers every track in the run, e.g. 3 tracks give
                // Range(1, 3).
                var range = new global::Core.Common.Support.Range(1, (uint)Math.Max(0, trackCount));
                var groupHeaderItem = new QueueItemHeader(firstItem, range);
                yield return groupHeaderItem;

                foreach (var preset in groupedItems)
                {
                    yield return new QueueItemGroupedTrack(preset, groupHeaderItem);
                }
            }
        }

        /// <summary>
        /// Prefers the album-title tag and falls back to the album tag, and prefers album artist
        /// and falls back to artist. It joins the two with "-", so "X" by "Y" gives "X-Y". Presets
        /// missing both pairs of tags all share one key and so group together when they are
        /// adjacent.
        /// </summary>
        public static string GetUniqueAlbum(IMediaPreset preset, ITagManager tagManager)
        {
            var albumTitle = preset[tagManager.Audio.AlbumTitle] ?? preset[tagManager.Audio.Album];
            var albumArtist = preset[tagManager.Audio.AlbumArtistName] ?? preset[tagManager.Audio.Artist];
            var title = albumTitle?.Value ?? string.Empty;
            var artist = albumArtist?.Value ?? string.Empty;
            var uniqueAlbum = title + "-" + artist;

            return uniqueAlbum;
        }
    }
    
    /// <summary>
    /// Marks a sequence for adjacent grouping, so the GroupBy call in the constructor binds to the
    /// extension below rather than LINQ's hash-based GroupBy.
    /// </summary>
    internal class WrappedAdjacentGrouping<T> : IAdjacentGrouping<T>
    {
        public IEnumerable<T> Wrapped { get; set; } = null!;
        public IEnumerator<T> GetEnumerator() => Wrapped.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            => GetEnumerator();
    }
    
    internal static class LinqExtensions
    {
        public static IAdjacentGrouping<T> WithAdjacentGrouping<T>(this IEnumerable<T> e)
            => new WrappedAdjacentGrouping<T> { Wrapped = e };
        
        /// <summary>
        /// Streams one group per run of consecutive equal keys, compared with CompareTo. For keys
        /// A, A, B, A it yields A at index 0 with 2 items, B at index 2 with 1 item and A at index
        /// 3 with 1 item. An empty source yields nothing.
        /// </summary>
        public static IEnumerable<IIndexedGrouping<K, T>> GroupBy<T,K>(this IAdjacentGrouping<T> source, Func<T,K> keySelector)
            where K : IComparable
        {
            List<T> elements = new ();
            var en = source.GetEnumerator();
            var count = 0;
            if (en.MoveNext())
            {
                var curKey = keySelector(en.Current);
                
                do
                {
                    var newKey = keySelector(en.Current);
                    
                    if (newKey.CompareTo(curKey) != 0)
                    {
                        // Index is the position of the run's first element, since count already
                        // includes every element of the run being closed.
                        yield return new Grouping<K, T>
                        {
                            Index = count - elements.Count,
                            Elements = elements,
                            Key = curKey
                        };
                        curKey = newKey;
                        // A fresh list is started so that groups already yielded keep their own
                        // elements.
                        elements = new List<T>();
                    }
                    
                    elements.Add(en.Current);
                    
                    ++count;
                }
                while (en.MoveNext());
                
                // The last run is never closed inside the loop, so it is emitted here.
                yield return new Grouping<K, T>
                {
                    Index = count - elements.Count,
                    Elements = elements,
                    Key = curKey
                };
            }
        }
    }
    internal class Grouping<K, T> : IIndexedGrouping<K, T>
    {
        public int Index { get; set; }
        public K Key { get; set; } = default!;
        public IEnumerable<T> Elements { get; set; } = null!;
        public IEnumerator<T> GetEnumerator() => Elements.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            => GetEnumerator();
    }
}
