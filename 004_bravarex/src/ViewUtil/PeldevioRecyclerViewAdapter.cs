using Android.Views;
using AndroidX.RecyclerView.Widget;
using bravarex.Core.Common.Snapshots;
using bravarex.Extensions;
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Input;

namespace bravarex.ViewUtil
{
    // Recycler view adapter that encapsulates single collection of cells, where each cell is the same type.
    // Implements collection specialisation as a recyclerview cannot give us incremental fetching information.
    // This means that items scrolled into view very quickly will appear missing as we don't know to refresh them.
    internal abstract class PeldevioRecyclerViewAdapter<TItem> : RecyclerView.Adapter, View.IOnClickListener
    {
        public virtual IReadOnlyList<TItem> Collection
        {
            // Setting null clears the adapter. Only collections that implement
            // INotifyCollectionChanged get incremental updates.
            set => SetNewCollection(value);
        }

        // Optional command to attach to items in the recycler view.
        // Sends through the item being selected to the command if the command exists.
        public ICommand OnItemClickCommand { get; set; }

        protected RecyclerView ParentRecyclerView { get; private set; }
        protected LayoutInflater LayoutInflater => layoutInflaterInternal.Value;

        /// <summary>
        /// Counts the adapter's own copy, not the bound collection, so it stays in step with the
        /// notifications already sent to the recycler view.
        /// </summary>
        public override int ItemCount => adapterCollection.Count;


        public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
        {
            base.OnAttachedToRecyclerView(recyclerView);
            ParentRecyclerView = recyclerView;
        }

        public override void OnDetachedFromRecyclerView(RecyclerView recyclerView)
        {
            base.OnDetachedFromRecyclerView(recyclerView);
            ParentRecyclerView = null;
        }

        // Holders should unsubscribe when the cells disappear off the screen.
        public void StopWatchingCollection()
        {
            if (boundCollection != null)
            {
                boundCollection.CollectionChanged -= OnCollectionChanged;
            }
        }

        // Holders should resubscribe when their cells reappear on the screen to get the up to date information
        public void StartWatchingCollection()
        {
            if(boundCollection != null)
            {
                boundCollection.CollectionChanged += OnCollectionChanged;

            }

            // Copies the collection again and refreshes everything, since any changes made while
            // unsubscribed were never seen.
            HandleReset();
        }

        // Notify our instances of moving an item rather than just resetting
        public void MoveItem(int oldPosition, int newPosition)
        {
            // Throws if oldPosition is out of range. The move is applied through the same path as
            // a bound collection's Move event.
            var entry = adapterCollection[oldPosition];

            var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, entry, newPosition, oldPosition);

            OnCollectionChanged(this, args);
        }

        public PeldevioRecyclerViewAdapter()
        {
            // Lazy, so the inflater is created on first use, which must come after
            // OnAttachedToRecyclerView.
            layoutInflaterInternal = new Lazy<LayoutInflater>(() =>
            {
                Do.Assert(ParentRecyclerView != null, "Called before attached to recycler view.");
                return LayoutInflater.FromContext(ParentRecyclerView.Context);
            });
        }


        // We set our internal collection based on cloning our external one
        // This is done instead of using the external directly as we do not know if we will get notified when they are modified.
        // (such as snapshots), but we need to know when a collection has been reset.
        private void ResetInternalCollection(IReadOnlyList<TItem> collection)
        {
            // In cases where we are working on a Snapshot, we try to reserve the appropriate amount of space up front to minimise resizing.
            var oldCount = adapterCollection.Count;

            // Clearing before the null check means a null or empty collection leaves the adapter
            // empty.
            adapterCollection.Clear();

            if (collection == null || collection.Count == 0)
            {
                return;
            }

            var vcol = collection as IVirtualSnapshot<TItem>;

            if (vcol != null)
            {
                int i = 0;
                // For a virtual snapshot, only positions that existed before are copied, up to the
                // first null, and the rest are filled with null. For example, with an old count of
                // 3 and a snapshot of 10, at most 3 items are taken and at least 7 nulls follow.
                var maxCount = Math.Min(vcol.Count, oldCount); 

                // Add a concrete instance for everything that was previously there
                while (i < maxCount)
                {
                    // Stop caching if we no longer have the item
                    if (vcol[i] == null) { break; }

                    adapterCollection.Add(vcol[i]);
                    ++i;
                }

                // Then null until everything that was new is added.
                while (i < vcol.Count)
                {
                    adapterCollection.Add(default);
                    ++i;
                }
            }
            else
            {
                adapterCollection.AddRange(collection);
            }
        }

        // Called to swap the underlying collection of this adapter.
        // We try to recycle old entries rather than nuking everything (allocating or deallocating cells is more expensive)
        private void SetNewCollection(IReadOnlyList<TItem> newCollection)
        {
            if(boundCollection != null)
            {
                boundCollection.CollectionChanged -= OnCollectionChanged;
            }

            ResetInternalCollection(newCollection);
            // Stays null for collections that do not report changes, so GetItemAt has nothing to
            // refill null entries from.
            boundCollection = null;

            if (newCollection != null)
            {
                if (newCollection is INotifyCollectionChanged notifyModel)
                {
                    boundCollection = notifyModel;
                    boundCollection.CollectionChanged += OnCollectionChanged;
                }
            }
           
            // A Reset always goes through HandleReset, which copies the bound collection again and
            // calls NotifyDataSetChanged.
            OnCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Reset: HandleReset(); break;

                case NotifyCollectionChangedAction.Add: HandleAdd(args); break;
                case NotifyCollectionChangedAction.Move: HandleMove(args); break;
                case NotifyCollectionChangedAction.Replace: HandleReplace(args); break;
                case NotifyCollectionChangedAction.Remove: HandleRemove(args); break;
            }
        }

        // Range check our adapter collection, fetching missing entries from the bound collection.
        // Returns the item in the list. (Even if it's null)
        public TItem GetItemAt(int position)
        {
            // Negative positions are not checked here and would throw from the list.
            if(position >= adapterCollection.Count)
            {
                Do.DebugAssert("Attempting to get item at an invalid range.");
                return default;
            }

            var incomingItem = adapterCollection[position];

            if (incomingItem != null)
            {
                return incomingItem;
            }

            // A null entry is filled in from the bound collection when it is a list, and the
            // result is stored so the next lookup hits the copy.
            if (!(boundCollection is IReadOnlyList<TItem> virtualCollection))
            {
                return incomingItem;
            }

            var updatedItem = virtualCollection[position];

            if (!ReferenceEquals(updatedItem, incomingItem))
            {
                adapterCollection[position] = updatedItem;
            }

            return updatedItem;
        }

        // On click should be routed from the relevant view holder to us.
        // We extract that items position in our collection;
        public void OnClick(View view)
        {
            if (view == null || ParentRecyclerView == null) { return; }

            var item = ParentRecyclerView.FindContainingViewHolder(view);

            if(item == null) { return; }

            var itemPosition = item.BindingAdapterPosition;

            // A holder whose position is still pending, for example during a layout pass, returns
            // NoPosition and the click is ignored.
            if(itemPosition == RecyclerView.NoPosition) { return; }

            var itemModel = GetItemAt(itemPosition);

            // Notify that an item was pressed in the recycler view.
            OnItemClick(itemPosition, view, itemModel);
        }


        // Called after an item is clicked in the view.
        // If overridden call the base methods afterwards to do implicit processing (such as item selection)
        protected virtual void OnItemClick(int position, View view, TItem item)
        {
            // Subclasses that override this should call the base afterwards so the command still
            // runs.
            OnItemClickCommand.ExecuteIfAble(item);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if(boundCollection != null)
                {
                    boundCollection.CollectionChanged -= OnCollectionChanged;
                    boundCollection = null;
                }

                adapterCollection.Clear();
            }
            base.Dispose(disposing);
        }


        private void HandleReset()
        {
            if (boundCollection is IReadOnlyList<TItem> readyBoundModel)
            {
                ResetInternalCollection(readyBoundModel);
            }

            NotifyDataSetChanged();
        }

        private void HandleAdd(NotifyCollectionChangedEventArgs args)
        {
            var additions = args.NewItems.Count;

            // Fast path.
            if(additions == 1)
            {
                // Insert throws when NewStartingIndex is past the end, and an index of -1 is not
                // handled.
                adapterCollection.Insert(args.NewStartingIndex, (TItem)args.NewItems[0]);
                NotifyItemInserted(args.NewStartingIndex);
                return;
            }

            for (var i = 0; i < args.NewItems.Count; ++i)
            {
                var index = args.NewStartingIndex + i;

                adapterCollection.Insert(index, (TItem)args.NewItems[i]);
            }

            NotifyItemRangeInserted(args.NewStartingIndex, additions);
        }

        private void HandleRemove(NotifyCollectionChangedEventArgs args)
        {
            var removal = args.OldItems.Count;

            // Fast path.
            if (removal == 1)
            {
                if (args.OldStartingIndex >= adapterCollection.Count)
                {
                    return;
                }

                adapterCollection.RemoveAt(args.OldStartingIndex);
                NotifyItemRemoved(args.OldStartingIndex);
                return;
            }

            // The range check covers only the start. RemoveRange throws if the removed range runs
            // past the end of the copy.
            if(args.OldStartingIndex >= adapterCollection.Count)
            {
                return;
            }

            adapterCollection.RemoveRange(args.OldStartingIndex, removal);
            NotifyItemRangeRemoved(args.OldStartingIndex, removal);
        }

        private void HandleMove(NotifyCollectionChangedEventArgs args)
        {
            // Moves that fall outside the copy are ignored, so the copy may drift from the source
            // until the next reset.
            if(args.OldStartingIndex >= adapterCollection.Count || args.NewStartingIndex >= adapterCollection.Count)
            {
                return;
            }

            // Shift
            adapterCollection.RemoveAt(args.OldStartingIndex);

            // Fix up collection to be inserted
            adapterCollection.Insert(args.NewStartingIndex, (TItem)args.OldItems[0]);

            NotifyItemMoved(args.OldStartingIndex, args.NewStartingIndex);
        }

        private void HandleReplace(NotifyCollectionChangedEventArgs args)
        {
            // The count comes from OldItems first, while the values written come from NewItems, so
            // both lists are assumed to be the same length.
            var replacements = (args.OldItems?.Count ?? args.NewItems?.Count ?? 0);

            if (replacements == 0) { return; }

            // Fast path
            if (replacements == 1)
            {
                if (args.OldStartingIndex >= adapterCollection.Count)
                {
                    return;
                }

                adapterCollection[args.OldStartingIndex] = (TItem)args.NewItems[0];
                NotifyItemChanged(args.OldStartingIndex);
                return;
            }

            for (var i = 0; i < replacements; i++)
            {
                var index = args.OldStartingIndex + i;

                if (index >= adapterCollection.Count)
                {
                    // Stops at the end of the copy without sending the range change, so items
                    // already written here are not redrawn.
                    return;
                }

                adapterCollection[index] = (TItem)args.NewItems[i];
            }

            NotifyItemRangeChanged(args.OldStartingIndex, replacements);
        }

        readonly Lazy<LayoutInflater> layoutInflaterInternal;

        INotifyCollectionChanged boundCollection = null;
        List<TItem> adapterCollection = new List<TItem>();
    }

}
