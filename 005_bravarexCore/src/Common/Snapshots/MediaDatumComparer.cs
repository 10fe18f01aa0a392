/*
 * Equality comparers for media datums and presets. MediaDatumComparer treats two datums as equal
 * when they share an id and agree on a few tags, or when both lack an id and share a URI tag.
 * MediaDatumIdComparer looks at ids alone, and MediaPresetComparer compares a preset's index and
 * state flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;

namespace bravarex.Core.Common.Snapshots
{
    public class MediaDatumComparer : IEqualityComparer<IMediaDatum>
    {
        private readonly ITagManager tagManager;
        
        // constructor implemented to allow doubles to be sent in to test
        // underlying functionality
        public MediaDatumComparer(ITagManager tagManager = null)
        {
            // Without an argument, a new TagManager supplies the tags compared below.
            this.tagManager = tagManager ?? new TagManager();
        }

        public bool Equals(IMediaDatum x, IMediaDatum y)
        {
            if (x is null && y is null)
            {
                return true;
            }

            // Two non-null datums with no id are matched by their URI tag; with equal ids they
            // must also agree on the favourited, playlist version, last-modified and shuffle-pin
            // tags. One null side, differing ids, or an id on only one side gives false.
            if (!(x is null) && !(y is null))
            {
                if (x.Id is null && y.Id is null)
                {
                    return CheckTagEquals(x, y, tagManager.Audio.Uri);
                }

                if (x.Id == y.Id)
                {
                    return CheckTagEquals(x, y, tagManager.Audio.Favourited)
                        && CheckTagEquals(x, y, tagManager.Playlist.Version)
                        && CheckTagEquals(x, y, tagManager.Playlist.LastModified)
                            && CheckTagEquals(x, y, tagManager.Pins.Shuffle); // NOTE - used to trigger Shuffle enabled/disabled button for playlists
                }
            }

            return false;
        }

        public int GetHashCode(IMediaDatum obj)
        {
            // GetHashCode uses the id, so instances that Equals treats as the same share a bucket.
            // Datums without an id all share one bucket and are told apart by Equals.
            return obj.Id?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// Tags match when both are null, or when both are present with the same number of values,
        /// equal position by position, so order counts: values a,b against b,a give false. One null
        /// tag and one present tag gives false.
        /// </summary>
        private bool CheckTagEquals(IMediaDatum x, IMediaDatum y, ITag tag)
        {
            var xTagValues = x[tag];
            var yTagValues = y[tag];

            if (xTagValues is null && yTagValues is null)
            {
                return true;
            }

            if (!(xTagValues is null) && !(yTagValues is null))
            {
                var xTagCount = xTagValues.Values.Count();
                var yTagCount = yTagValues.Values.Count();
                
                if (xTagCount == yTagCount)
                {
                    // test individual values for tag
                    for (int i = 0; i < xTagCount; i++)
                    {
                        var xVal = xTagValues.Values.ElementAt(i);
                        var yVal = yTagValues.Values.ElementAt(i);
                        
                        if (xVal != yVal)
                        {
                            return false;
                        }
                    }

                    return true;
                }
                
                return false;
            }

            return false;
        }
    }
    
    public class MediaDatumIdComparer : IEqualityComparer<IMediaDatum>
    {
        public bool Equals(IMediaDatum x, IMediaDatum y)
        {
            // Ignores tags entirely, so two datums with the same id and different tag values count
            // as equal.
            return x.Id == y.Id;
        }

        public int GetHashCode(IMediaDatum obj)
        {
            return obj.Id.GetHashCode();
        }
    }
    
    internal class MediaPresetComparer : IEqualityComparer<IMediaPreset>
    {
        public bool Equals(IMediaPreset x, IMediaPreset y)
        {
            if (x is null && y is null) return true;

            if ((x is null) ^ (y is null))
            {
                return false;
            }

            return
                x.Index == y.Index &&
                x.Buffering == y.Buffering &&
                x.Playing == y.Playing &&
                x.Selected == y.Selected;
        }

        /// <summary>
        /// Every preset shares one hash bucket, so hashed lookups fall back to Equals for each
        /// comparison.
        /// </summary>
        public int GetHashCode(IMediaPreset obj) => 1; // known required so don't spend resources with differing IDs
    }
}
