/*
 * Records how index ranges move during a reorder, mapping each target range to the source ranges
 * that filled it. Add merges a new target into the first existing key that is CongruentWith it, by
 * union, and appends the source. Targets and Sources return ranges sorted by Minimum.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Core.Common.Support;
using Range = Core.Common.Support.Range;

namespace bravarex.Core.Queue.ViewModels.Helpers
{
    public class ReorderMap
    {
        /// <summary>
        /// Maps target ranges to their source ranges; the number of keys shrinks whenever a new
        /// target merges into an existing one.
        /// </summary>
        Dictionary<Range, List<Range>> ReorderMapping { get; } = new();

        public IEnumerable<Range> Targets => ReorderMapping.Keys.OrderBy(r => r.Minimum);

        public ReorderMap() { }

        public ReorderMap(Range fromIndices, Range toIndices)
        {
            this.Add(fromIndices, toIndices);
        }

        public void Add(Range fromIndices, Range toIndices)
        {
            // Source and target must be the same length. Zero-length pairs are ignored; for
            // example, Add(0..2, 5..7) on an empty map stores key 5..7 with the source list
            // [0..2].
            if (fromIndices.Length != toIndices.Length)
            {
                throw new InvalidOperationException("attempting to resize whilst reordering");
            }

            if (fromIndices.Length == 0)
            {
                return;
            }

            if(ReorderMapping.Count == 0)
            {
                this.ReorderMapping[toIndices] = new List<Range>() {
                    fromIndices
                };
                return;
            }

            var existingContainingRange = this.ReorderMapping.Keys.Where(r => r.CongruentWith(toIndices)).FirstOrDefault();
            // A zero-length result is treated as no match, and toIndices becomes a new key.
            if (existingContainingRange.Length == 0)
            {
                this.ReorderMapping[toIndices] = new List<Range>() {
                    fromIndices
                };
                return;
            }

            var updatedContainingRange = existingContainingRange.UnionWith(toIndices);
            var existingSourceRanges = this.ReorderMapping[existingContainingRange];
            existingSourceRanges.Add(fromIndices);
            // A key is never changed in place: the old key is removed and the union is added with
            // the same source list, now extended.
            this.ReorderMapping.Remove(existingContainingRange);
            this.ReorderMapping.Add(updatedContainingRange, existingSourceRanges);
        }

        /// <summary>
        /// Looks up an exact key as listed by Targets, and returns null for any other range.
        /// </summary>
        public IEnumerable<Range> Sources(Range target)
        {
            if(!this.ReorderMapping.TryGetValue(target, out var sources))
            {
                return null;
            }
            else
            {
                return sources.OrderBy(x => x.Minimum);
            }
        }
    }
}
