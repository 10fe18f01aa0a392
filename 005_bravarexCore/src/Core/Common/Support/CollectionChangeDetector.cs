/*
 * Compares an initial and a final sequence of reference items and reports the changes between them
 * as Modification records. It finds runs of inserted items, runs of removed items, runs of shared
 * items that moved, and runs of shared items whose state differs. Both inputs are copied into
 * lists at construction, and item identity follows the optional equality comparer. Each distinct
 * item is located by its first position in each list through lazily built index dictionaries.
 * Reordering subtracts the effects of insertions, subtractions and other moves from each shared
 * item's raw position change, and each result property caches the sequence it first produces.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core.Common.Support
{
    public class CollectionChangeDetector<T>
         where T : class
    {
        public enum ModificationType
        {
            Insertion,
            Reorder,
            Replacement,
            Subtraction
        }

        /// <summary>
        /// Change record held in a Tuple: Item1 is a list copy of the affected items, Item2 the
        /// range they occupied in the initial collection, Item3 the range in the final collection
        /// (null for subtractions) and Item4 the kind of change.
        /// </summary>
        public class Modification : Tuple<IEnumerable<T>, Range, Range?, ModificationType>
        {
            public ModificationType Action => Item4;

            public Range At => Item2;

            public int Distance => Math.Abs(Vector);

            public bool IsInsertion => Item4 == ModificationType.Insertion;

            public bool IsReorder => Item4 == ModificationType.Reorder;

            public bool IsReplacement => Item4 == ModificationType.Replacement;

            public bool IsSubtraction => Item4 == ModificationType.Subtraction;

            public IEnumerable<T> Modified => Item1;

            public Range? To => Item3;

            /// <summary>
            /// Signed shift from the initial start to the final start; with no final range it is 0,
            /// so subtractions never count as moves. For example, At starting at 2 and To starting
            /// at 5 gives Vector 3, and the reverse gives -3, with Distance 3 in both cases.
            /// </summary>
            public int Vector => (To is not null ? To.Value.Start : At.Start) - At.Start;

            public Modification(ModificationType action, IEnumerable<T> items, Range initial, Range? final)
                : base(new List<T>(items), initial, final, action)
            {
                // Ranges must match in length only when a final range is given; a null final range
                // skips the check.
                if (final is not null)
                {
                    if (!(initial.Length == (final?.Length ?? 0)))
                    {
                        throw new ArgumentException("initial and final ranges are of different sizes");
                    }
                }
            }

            public Modification(ModificationType action, T item, Range initial, Range final)
                : this(action, new List<T> { item }, initial, final)
            {
            }
        }

        public IEnumerable<T> FinalCollection { get; }

        public IEnumerable<T> InitialCollection { get; }

        /// <summary>
        /// When null, the HashSets and dictionaries built below fall back to the default equality
        /// of T.
        /// </summary>
        private IEqualityComparer<T>? EqualityComparitor { get; }

        /// <summary>
        /// Built on first use and shared by insertion, reordering, replacement and subtraction
        /// detection, so each list is indexed at most once.
        /// </summary>
        private Lazy<Dictionary<T, int>> FinalCollectionIndex { get; }

        private Lazy<Dictionary<T, int>> InitialCollectionIndex { get; }

        /// <summary>
        /// Maps each distinct item to the index of its first occurrence and ignores later
        /// duplicates, so [a, b, a] yields a→0 and b→1.
        /// </summary>
        private static Dictionary<T, int> CreateIndex(IEnumerable<T> values, IEqualityComparer<T>? comparitor = null)
        {
            var kvps = from v in values.Select((v, vIndex) => new KeyValuePair<T, int>(v, vIndex))
                       group v by v.Key into g
                       select g.First();

            var index = new Dictionary<T, int>(comparitor);

            foreach (var kvp in kvps)
            {
                // The grouping above uses default equality while the dictionary uses the comparer,
                // so two groups can collide here; the check keeps the earlier group's index
                // instead of letting Add throw.
                if (!index.ContainsKey(kvp.Key))
                {
                    index.Add(kvp.Key, kvp.Value);
                }
            }
            
            return index;
        }

        /// <summary>
        /// The cache stores the sequence returned by DetermineInsertions; because that method is an
        /// iterator, each enumeration of the cached sequence runs its body again.
        /// </summary>
        public IEnumerable<Modification> Insertions
        {
            get
            {
                if (CachedInsertions is null)
                {
                    CachedInsertions = DetermineInsertions();
                }
                return CachedInsertions;
            }
        }

        /// <summary>
        /// Compares as sets, so an item that appears once initially and twice finally does not
        /// count as inserted.
        /// </summary>
        public bool ItemsInserted
        {
            get
            {
                var addedItems = new HashSet<T>(FinalCollection, EqualityComparitor);

                addedItems.ExceptWith(InitialCollection);

                return addedItems.Any();
            }
        }

        /// <summary>
        /// True when any item is present in only one of the two collections, that is, inserted or
        /// subtracted.
        /// </summary>
        public bool ItemsInsertedOrSubtracted
        {
            get
            {
                var diffItems = new HashSet<T>(InitialCollection, EqualityComparitor);

                diffItems.SymmetricExceptWith(FinalCollection);

                return diffItems.Any();
            }
        }

        private IEnumerable<Modification>? CachedInsertions { get; set; }

        /// <summary>
        /// Yields one Insertion per range of final positions of items absent from the initial
        /// collection, in position order.
        /// </summary>
        private IEnumerable<Modification>? DetermineInsertions()
        {
            var addedItems = new HashSet<T>(FinalCollection, EqualityComparitor);

            addedItems.ExceptWith(InitialCollection);

            if (addedItems.Count == 0)
            {
                yield break;
            }

            var finalIndex = FinalCollectionIndex.Value;
            // Each added item contributes only its first position in the final collection.
            var insertions = addedItems
                .Select(i => finalIndex[i])
                .OrderBy(index => index);

            var action = ModificationType.Insertion;
            int insertionOffset = 0;
            int rangeLength = 0;

            foreach (var range in Range.FromIndices(insertions))
            {
                // The range length is capped at int.MaxValue so it can be added to the int running
                // offset.
                rangeLength = Math.Max(int.MinValue, (int)Math.Min((uint)int.MaxValue, range.Length));

                // The initial-side range is the final range shifted back by the total length of
                // earlier inserted ranges, giving where the run sits before those insertions. For
                // example, inserted final runs of length 2 at 1 and length 1 at 5 give initial
                // starts 1 and 3.
                var from = range.Offset(-1 * insertionOffset);
                var modified = FinalCollection.ElementsInRange(range);

                yield return new Modification(action, modified, from, range);

                insertionOffset += rangeLength;
            }
        }

        /// <summary>
        /// Both inputs are copied into new lists, so later changes to the caller's sequences do not
        /// alter the results; a null input is treated as empty.
        /// </summary>
        public CollectionChangeDetector(IEnumerable<T>? initial = null, IEnumerable<T>? final = null, IEqualityComparer<T>? comparer = null)
        {
            InitialCollection = initial == null ? new List<T>() : new List<T>(initial);

            FinalCollection = final == null ? new List<T>() : new List<T>(final);

            EqualityComparitor = comparer;

            FinalCollectionIndex = new Lazy<Dictionary<T, int>>(() => CreateIndex(FinalCollection, EqualityComparitor));

            InitialCollectionIndex = new Lazy<Dictionary<T, int>>(() => CreateIndex(InitialCollection, EqualityComparitor));
        }

        public IEnumerable<Modification> Reordering
        {
            get
            {
                if (CachedReordering is null)
                {
                    CachedReordering = DetermineReordering();
                }
                return CachedReordering;
            }
        }

        private IEnumerable<Modification>? CachedReordering { get; set; }
        
        /// <summary>
        /// Groups single-item moves by Vector, largest first. Within each group it pairs the merged
        /// initial ranges with the merged final ranges in start order to form multi-item Reorder
        /// records.
        /// </summary>
        private static IEnumerable<Modification> CoallesceMovements(IEnumerable<Modification> movements)
        {
            foreach (var vectorMovements in movements
                .GroupBy(m => m.Vector)
                .OrderByDescending(g => g.Key))
            {
                var fromSet = Range.FromRanges(vectorMovements.Select(m => m.At)).OrderBy(r => r.Start);
                var toSet = Range.FromRanges(vectorMovements.Select(m => m.To!.Value)).OrderBy(r => r.Start);

                var action = ModificationType.Reorder;

                var modifications = fromSet
                    .Zip(toSet, (from, to) =>
                    {
                        // Each record collects the group's items whose own initial and final
                        // ranges fall inside the paired ranges; Zip stops at the shorter of the
                        // two range lists.
                        return new Modification(action,
                            vectorMovements
                                .Where(m => from.Contains(m.At) && to.Contains(m.To!.Value))
                                .SelectMany(m => m.Modified)
                            , from, to);
                    });

                foreach (var modification in modifications)
                {
                    yield return modification;
                }
            }
        }

        /// <summary>
        /// Starts from every shared item's raw move between first positions, then drops moves that
        /// are fully explained by insertions, subtractions and other moves.
        /// </summary>
        private IEnumerable<Modification> DetermineReordering()
        {
            var sharedItems = new HashSet<T>(InitialCollection, EqualityComparitor);

            sharedItems.IntersectWith(FinalCollection);
            
            var initialPositions = InitialCollectionIndex.Value;
            var finalPositions = FinalCollectionIndex.Value;

            var action = ModificationType.Reorder;

            // Items whose first positions match have Vector 0 and are filtered out before
            // coalescing.
            var movements = CoallesceMovements(
                sharedItems
                    .Select(e => new Modification(action, e, new Range(initialPositions[e], 1), new Range(finalPositions[e], 1)))
                    .Where(m => m.Vector != 0))
                    ;

            if (!movements.Any())
            {
                return new List<Modification>();
            }
            
            // Longer runs are resolved first, then smaller shifts, so a move dropped early no
            // longer contributes offsets to the moves examined after it.
            var processedMovements = movements
                .OrderByDescending(m => m.At.Length)
                .ThenBy(m => m.Vector)
                .ToList()
                ;

            long insertionOffset = 0;
            long subtractionOffset = 0;

            // Holds the moves still considered real; the offset methods read from it, so removals
            // during the loop change later results.
            var adjusted = new HashSet<Modification>(processedMovements);

            foreach (var movement in processedMovements)
            {
                if (!adjusted.Any())
                {
                    break;
                }

                if (adjusted.Contains(movement))
                {
                    insertionOffset = InsertionOffset(adjusted, movement);
                    subtractionOffset = SubtractionOffset(adjusted, movement);

                    // A move is dropped when its shift equals the insertions and moves landing
                    // ahead of it minus the subtractions and moves leaving from before it. For
                    // initial [a, b] and final [x, a, b], the shift of a and b has Vector 1,
                    // insertion offset 1 and subtraction offset 0, so it resolves to 0 and is
                    // removed.
                    var resolvedVector = movement.Vector - (insertionOffset - subtractionOffset);

                    if (resolvedVector == 0)
                    {
                        adjusted.Remove(movement);
                    }
                }
            }
            // Remaining moves are returned in initial-position order.
            return adjusted.OrderBy(m => m.At.Start);
        }

        /// <summary>
        /// Sums the final lengths of insertions that end before the move's final start, plus
        /// remaining moves that start after it in the initial list but end before it in the final
        /// list.
        /// </summary>
        private long InsertionOffset(IEnumerable<Modification> movements, Modification movement)
        {
            var relevantPrecedingInsertions = Insertions
                .Where(m => m.To!.Value.Maximum < movement.To!.Value.Start);

            var relevantPrecedingMovements = movements
                .Where(m => m.At.Minimum > movement.At.Maximum && m.To!.Value.Maximum < movement.To!.Value.Minimum);

            return relevantPrecedingInsertions.Sum(m => (long)m.To!.Value.Length) + relevantPrecedingMovements.Sum(m => (long)m.To!.Value.Length);
        }

        /// <summary>
        /// Mirrors InsertionOffset on the initial side: sums subtractions ending before the move's
        /// initial start, plus remaining moves that start before it initially but land after it
        /// finally.
        /// </summary>
        private long SubtractionOffset(IEnumerable<Modification> movements, Modification movement)
        {
            var relevantPrecedingSubtractions = Subtractions
                .Where(m => m.At.Maximum < movement.At.Start);

            var relevantPrecedingMovements = movements
                .Where(m => m.At.Maximum < movement.At.Start && m.To!.Value.Minimum > movement.To!.Value.Maximum);

            return relevantPrecedingSubtractions.Sum(m => (long)m.At.Length) + relevantPrecedingMovements.Sum(m => (long)m.At.Length);
        }

        public IEnumerable<Modification> Replacements
        {
            get
            {
                if (CachedReplacements is null)
                {
                    CachedReplacements = DetermineReplacements();
                }
                return CachedReplacements;
            }
        }

        private IEnumerable<Modification>? CachedReplacements { get; set; }

        /// <summary>
        /// Reports nothing unless the comparer implements IChangeComparer, since state differences
        /// cannot be checked otherwise.
        /// </summary>
        private IEnumerable<Modification>? DetermineReplacements()
        {
            var changeComparitor = EqualityComparitor as IChangeComparer<T>;

            if (changeComparitor is null)
            {
                yield break;
            }

            var initialPositions = InitialCollectionIndex.Value;
            var finalPositions = FinalCollectionIndex.Value;

            var sharedItems = new HashSet<T>(InitialCollection, EqualityComparitor);
            sharedItems.IntersectWith(FinalCollection);

            // Final positions of shared items whose state differs, turned into ranges; elements
            // are compared at each item's first initial and first final position.
            var replacementRanges = Range.FromIndices(sharedItems
                .Select(e => new { Initial = initialPositions[e], Final = finalPositions[e] })
                .Where(p => DetectReplacement(changeComparitor, InitialCollection.ElementAt(p.Initial), FinalCollection.ElementAt(p.Final)))
                .Select(p => p.Final));

            var modifications = replacementRanges
                .Select(r => new Modification(ModificationType.Replacement, FinalCollection.ElementsInRange(r), r, r));

            // Each final-side run is split by where its items sat initially, yielding one
            // Replacement per initial range. For a final run at 4 to 6 whose items came from an
            // initial run of two and a separate single item, the results pair the run of two with
            // final start 4 and the single item with final start 6.
            foreach (var modification in modifications)
            {
                var finalPositionsInRange = modification.Modified
                    .Select(e => initialPositions[e]);

                var originalRanges = Range.FromIndices(finalPositionsInRange).ToList();

                // Running offset into the run's items, used both to slice Modified and to place
                // each piece at the matching final position.
                uint rangeOffset = 0;

                foreach (var range in originalRanges)
                {
                    var rangeInSource = new Range((int)rangeOffset, range.Length);
                    var rangeInModified = new Range(modification.At.Start + (int)rangeOffset, range.Length);

                    rangeOffset += range.Length;

                    yield return new Modification(ModificationType.Replacement, modification.Modified.ElementsInRange(rangeInSource), range, rangeInModified);
                }
            }
        }

        /// <summary>
        /// A differing state hash reports a change without calling StateChanged; equal hashes defer
        /// to StateChanged.
        /// </summary>
        private static bool DetectReplacement(IChangeComparer<T>? comparitor, T initial, T final)
        {
            if (comparitor is null) { return false; }

            int? initialHashCode = comparitor?.GetStateHashCode(initial);
            int? finalHashCode = comparitor?.GetStateHashCode(final);

            if (initialHashCode != finalHashCode)
            {
                return true;
            }

            return comparitor!.StateChanged(initial, final);
        }

        /// <summary>
        /// Set comparison, so removing one of several equal copies is not reported.
        /// </summary>
        public bool ItemsSubtracted
        {
            get
            {
                var removedItems = new HashSet<T>(InitialCollection, EqualityComparitor);

                removedItems.ExceptWith(FinalCollection);

                return removedItems.Any();
            }
        }

        public IEnumerable<Modification> Subtractions
        {
            get
            {
                if (CachedSubtractions is null)
                {
                    CachedSubtractions = DetermineSubtractions();
                }
                return CachedSubtractions;
            }
        }

        private IEnumerable<Modification>? CachedSubtractions { get; set; }

        /// <summary>
        /// Builds one Subtraction per range of initial positions of items missing from the final
        /// collection; these records have no final range and so have Vector 0.
        /// </summary>
        private IEnumerable<Modification> DetermineSubtractions()
        {
            var removedItems = new HashSet<T>(InitialCollection, EqualityComparitor);

            removedItems.ExceptWith(FinalCollection);

            if (removedItems.Count == 0)
            {
                return new List<Modification>();
            }

            var positionIndex = InitialCollectionIndex.Value;

            // Each removed item contributes only its first position in the initial collection.
            var positions = Range.FromIndices(removedItems.Select(i => positionIndex[i]).OrderBy(p => p));

            var action = ModificationType.Subtraction;

            return positions.Select(r => new Modification(action, InitialCollection.ElementsInRange(r), r, null));
        }
    }
}
