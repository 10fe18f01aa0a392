/*
 * Extends ObservableCollection with bulk insert, move, remove and replace operations that change
 * the backing list directly and then raise one collection-changed event plus property-changed
 * events for "Count" and "Item[]", instead of one set per element. Two protected flags mute both
 * notification overrides while the collection is in a changed but not yet announced state.
 * PerformUpdates runs caller code with notifications muted and announces the result afterwards,
 * while the range methods check bounds against a Range over the current count before touching
 * anything, so a rejected call leaves the list unchanged.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Core.Common.Support;
using Range = Core.Common.Support.Range;

namespace bravarex.Core.Support
{
    public class ObservableItemCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Returns without raising the event while either flag is set, so single-item edits made
        /// during a bulk operation stay silent.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if ((RequireDeferredNotification) || (PerformingCompositeModification))
                return;

            base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if ((RequireDeferredNotification) || (PerformingCompositeModification))
                return;

            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Set by the range methods around their direct edits of Items and cleared before they
        /// raise their own summary events.
        /// </summary>
        protected bool RequireDeferredNotification { get; set; }
        /// <summary>
        /// Set only while PerformUpdates runs the caller's actions, so Add, Remove and similar
        /// calls inside those actions raise nothing.
        /// </summary>
        protected bool PerformingCompositeModification { get; set; }

        public ObservableItemCollection()
            : base()
        {
        }

        public ObservableItemCollection(IEnumerable<T> items)
            : base(items)
        {
        }

        public ObservableItemCollection(List<T> items)
            : base(items)
        {
        }

        /// <summary>
        /// A null action returns at once and raises nothing.
        /// </summary>
        public void PerformUpdates(Action<ObservableItemCollection<T>> updateActions, bool shouldNotifyReset = true)
        {
            if (updateActions == null)
                return;
            
            // Captured before the actions run so "Count" is announced only when the size actually
            // changed, e.g. 4 items before and 4 after gives no "Count" event.
            var initialCount = Count;
            PerformingCompositeModification = true;
            try
            {
                updateActions(this);
            }
            finally
            {
                // Cleared in finally so a throwing action does not leave the collection muted, but
                // the exception then skips every notification below.
                PerformingCompositeModification = false;
            }
            var finalCount = Count;
            if (shouldNotifyReset)
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            if (initialCount != finalCount)
                OnPropertyChanged(new PropertyChangedEventArgs("Count")); 
            // Raised unconditionally because the actions may have changed elements even when the
            // count stayed the same.
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        }

        public void AddRange(IEnumerable<T> collection)
        {
            InsertRange(Count, collection);
        }

        public void InsertRange(int index, IEnumerable<T> collection)
        {
            // The input is copied to a list so it is enumerated once and the same items can be
            // passed in the Add event.
            var items = collection != null ? collection.ToList() : null;
            if ((items == null) || (items.Count == 0))
                return;

            var oldCount = Count;
            var insertionRange = new Range(0, (uint)oldCount);
            // Index equal to Count is accepted explicitly so that insertion at the end, as
            // AddRange does, is allowed.
            if ((!insertionRange.Contains(index)) && (index != Count))
                throw new ArgumentOutOfRangeException("index", "insertion point out of bounds");

            CheckReentrancy();
            RequireDeferredNotification = true;

            int insertionIndex = index;
            foreach (var item in items)
            {
                // Writes to the inner Items list, which bypasses the per-item insert notifications
                // of the base class; the items keep their input order starting at index.
                Items.Insert(insertionIndex, item);
                ++insertionIndex;
            }

            RequireDeferredNotification = false;

            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, items, index));
        }

        public void MoveRange(int fromIndex, int toIndex, UInt32 count = 1)
        {
            // A zero count or an unchanged position is a no-op with no events.
            if (count < 1)
                return;

            if (fromIndex == toIndex)
                return;

            var sourceRange = new Range(fromIndex, count);
            var destinationRange = new Range(toIndex, count);

            var currentRange = new Range(0, (UInt32)Count);
            if (!currentRange.Contains(sourceRange))
                throw new ArgumentOutOfRangeException("fromIndex", "move source range out of bounds");
            if (!currentRange.Contains(destinationRange))
                throw new ArgumentOutOfRangeException("toIndex", "move source range out of bounds");

            CheckReentrancy();
            RequireDeferredNotification = true;

            // The moved items are copied before removal because the removal loop changes the
            // indices they would be read from.
            List<T> movedItems = Items.ElementsInRange(sourceRange).ToList();
            // Removes from the highest index down so the remaining indices stay valid, e.g.
            // indices 2, 3, 4 are removed as 4, then 3, then 2.
            foreach (var removalIndex in sourceRange.Indices.Reverse())
            {
                Items.RemoveAt(removalIndex);
            }

            // Insertion happens in the shortened list, e.g. with 5 items, moving 2 from 0 to 3
            // leaves 3 items and then inserts at 3 and 4, the last positions.
            int insertionIndex = destinationRange.Start;
            foreach (var movedItem in movedItems)
            {
                Items.Insert(insertionIndex, movedItem);
                ++insertionIndex;
            }

            RequireDeferredNotification = false;

            // Large moves become a Reset, e.g. with 10 items a count of 6 exceeds 5 and resets,
            // while a count of 5 raises a Move event.
            if (count > ((uint)currentRange.Length / 2))
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
            else
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, movedItems, toIndex, fromIndex));
            }
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        }

        public void RemoveRange(int index, int count)
        {
            if (count < 1)
                return;

            var removalRange = new Range(index, (uint)count);

            var currentRange = new Range(0, (UInt32)Count);
            if (!currentRange.Contains(removalRange))
                throw new ArgumentOutOfRangeException("index", "removal range out of bounds");

            CheckReentrancy();
            RequireDeferredNotification = true;

            var removedItems = Items.ElementsInRange(removalRange).ToList();
            foreach (var removalIndex in removalRange.Indices.Reverse())
            {
                Items.RemoveAt(removalIndex);
            }

            RequireDeferredNotification = false;

            // Emptying the list is reported as a Reset; otherwise the removed items are reported
            // with their starting index.
            if (Count == 0)
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
            else
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItems, index));
            }
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        }

        public void ReplaceRange(int index, IEnumerable<T> collection)
        {
            var items = collection != null ? collection.ToList() : null;
            // The range length is the number of replacement items, so a null or empty collection
            // gives length 0 and returns without changes.
            var replacementRange = new Range(index, (UInt32)(items?.Count ?? 0));
            if (replacementRange.Length == 0)
                return;

            var currentCount = Count;
            if (!new Range(0, (uint)currentCount).Contains(replacementRange))
                throw new ArgumentOutOfRangeException("index", "replacement range out of bounds");

            CheckReentrancy();

            RequireDeferredNotification = true;

            int replacementIndex = index;
            // The old items are captured before overwriting so the Replace event can carry both
            // old and new items.
            var replacedItems = Items.ElementsInRange(replacementRange).ToList();
            foreach (var replacementItem in items)
            {
                Items[replacementIndex] = replacementItem;
                ++replacementIndex;
            }
            RequireDeferredNotification = false;

            // Passing the bounds check with a length equal to Count means the whole list was
            // replaced, which is reported as a Reset. No "Count" event follows because replacement
            // does not change the size.
            if (currentCount == items.Count)
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
            else
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, items, replacedItems, index));
            }
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        }
    }
}
