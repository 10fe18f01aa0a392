/*
 * Models a run of consecutive integers by a start and an unsigned length, with Minimum as the
 * first value, Maximum as the last and Next as one past the end. Every instance method returns a
 * new Range, since both fields are readonly. The static FromIndices and FromRanges walk their
 * input in the given order and merge only neighbours that continue each other exactly. Nothing is
 * sorted first, so unordered input yields more, shorter runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core.Common.Support
{
    public struct Range : IComparable<Range>, IEquatable<Range>
    {
        public readonly uint Length;
        public readonly int Start;

        /// <summary>
        /// Returns 0 whenever this range contains the other, otherwise orders by Maximum. For
        /// example, [0 ... 9] against [2 ... 4] gives 0, and [0 ... 3] against [2 ... 5] gives -1.
        /// </summary>
        public int CompareTo(Range other)
        {
            if (Contains(other))
            {
                return 0;
            }

            if (other.Maximum < Maximum)
            {
                return 1;
            }

            return -1;
        }

        public bool Equals(Range other)
        {
            return Start == other.Start && Length == other.Length;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (!(obj is Range))
            {
                throw new InvalidOperationException(
                    "attempting to determine equality between Range & another type");
            }

            return Equals((Range)obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format($"[{Minimum} ... {Maximum}]");
        }

        public Range Extend(uint distance)
        {
            return new Range(Start, Length + distance);
        }

        /// <summary>
        /// Extends the current run only when the next index equals its Next. For example,
        /// 3,4,5,9,10 yields [3 ... 5] and [9 ... 10], while 5,4 or 3,3 yield two one-length runs
        /// each.
        /// </summary>
        public static IEnumerable<Range> FromIndices(IEnumerable<int> indices)
        {
            Range? newRange = null;

            // Returning early on null or empty input guarantees newRange is set before the final
            // yield.
            if (indices?.Any() != true)
            {
                yield break;
            }

            foreach (int index in indices)
            {
                if (newRange?.Next == index)
                {
                    newRange = new Range(newRange.Value.Start, newRange.Value.Length + 1);
                    continue;
                }

                if (newRange != null)
                {
                    yield return newRange.Value;
                }

                newRange = new Range(index, 1);
            }


            yield return newRange.Value;
        }

        /// <summary>
        /// Joins a range onto the pending run only when its Start equals the run's start plus the
        /// summed length. For example, (0,3),(3,2),(7,1) yields (0,5) and (7,1). Overlapping ranges
        /// are not joined.
        /// </summary>
        public static IEnumerable<Range> FromRanges(IEnumerable<Range> ranges)
        {
            int? newRange = null;
            uint len = 0;

            if (ranges?.Any() != true)
            {
                yield break;
            }

            foreach (Range range in ranges)
            {
                if (newRange == null)
                {
                    newRange = range.Start;
                    len = range.Length;
                    continue;
                }

                if (range.Start == newRange + len)
                {
                    len += range.Length;
                    continue;
                }

                yield return new Range(newRange.Value, len);

                newRange = range.Start;
                len = range.Length;
            }

            yield return new Range(newRange.Value, len);
        }

        public Range Offset(int distance)
        {
            return new Range(Start + distance, Length);
        }

        public Range(int start = 0, uint length = 0)
        {
            Start = start;
            Length = length;
        }

        /// <summary>
        /// Spans both ranges and any gap between them. For example, [0 ... 2] with [5 ... 6] gives
        /// start 0 and Next max(3,7)=7, so length 7, [0 ... 6].
        /// </summary>
        public Range UnionWith(Range other)
        {
            int start = Math.Min(Minimum, other.Minimum);
            uint length = (uint)(Math.Max(Next, other.Next) - start);

            return new Range(start, length);
        }

        /// <summary>
        /// Yields Start up to Next minus 1, so nothing when Length is 0.
        /// </summary>
        public IEnumerable<int> Indices
        {
            get
            {
                for (int i = Start; i < Next; i++)
                {
                    yield return i;
                }
            }
        }

        /// <summary>
        /// The sum is computed in long, then capped at int.MaxValue and floored at Start. Start 5
        /// and Length 3 give 3+4=7. With Length 0 the sum is 4, which is raised to 5.
        /// </summary>
        public int Maximum => (int)Math.Max(Minimum, Math.Min(int.MaxValue, Length + (Start - 1)));
        public int Minimum => Start;
        /// <summary>
        /// Start 5 and Length 3 give 8. The result is capped at int.MaxValue, and Length 0 gives
        /// Start.
        /// </summary>
        public int Next => (int)Math.Max(Minimum, Math.Min(int.MaxValue, Start + Length));

        public bool Contains(int value)
        {
            return value >= Minimum && value <= Maximum;
        }

        /// <summary>
        /// True when the other range begins right after this one or ends right before it. For
        /// example, [0 ... 4] and [5 ... 6].
        /// </summary>
        public bool CongruentWith(Range other)
        {
            return other.Minimum == Maximum + 1 || other.Maximum == Minimum - 1;
        }

        public bool Contains(Range other)
        {
            return other.Minimum >= Minimum && other.Maximum <= Maximum;
        }
    }
}
