// Stand-in of AndroidX.RecyclerView.Widget: a recycler view that creates and binds a holder for every item of its adapter
// (no scrolling window), layout managers, ConcatAdapter and ItemTouchHelper.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        public const int NoPosition = -1;
        public const int Vertical = 1;
        private readonly List<ViewHolder> iHolders = new List<ViewHolder>();

        public RecyclerView(Context context) : base(context) { }
        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        private Adapter CurrentAdapter { get; set; }
        private LayoutManager iLayout;
        public bool HasFixedSize { get; set; }

        /// <summary>
        /// Only stored here: the layout manager neither measures nor places rows, unlike AndroidX.
        /// </summary>
        public void SetLayoutManager(LayoutManager layout) => iLayout = layout;

        public void SetAdapter(Adapter adapter)
        {
            if (CurrentAdapter != null)
            {
                CurrentAdapter.Observers.Remove(this);
                CurrentAdapter.OnDetachedFromRecyclerView(this);
            }
            Clear();
            CurrentAdapter = adapter;
            if (adapter == null) return;
            adapter.Observers.Add(this);
            adapter.OnAttachedToRecyclerView(this);
            Rebuild();
        }

        /// <summary>
        /// Empty in this stub, as every row already exists; AndroidX scrolls to the item.
        /// </summary>
        public void ScrollToPosition(int position) { }

        public ViewHolder FindContainingViewHolder(View view)
        {
            for (var v = view; v != null; v = v.Parent as View)
            {
                var holder = iHolders.FirstOrDefault(h => h.ItemView == v);
                if (holder != null) return holder;
            }
            return null;
        }

        public ViewHolder GetChildViewHolder(View child) => iHolders.FirstOrDefault(h => h.ItemView == child);

        /// <summary>
        /// Gives the binding position, which under a ConcatAdapter counts from the inner adapter's
        /// start; AndroidX returns the absolute position in the whole adapter.
        /// </summary>
        public int GetChildAdapterPosition(View child) => GetChildViewHolder(child)?.BindingAdapterPosition ?? NoPosition;

        internal ViewHolder HolderAt(int aPosition) => aPosition >= 0 && aPosition < iHolders.Count ? iHolders[aPosition] : null;

        /// <summary>The touch helper attached to this view, which turns a user's drag of a row into its callbacks.</summary>
        internal ItemTouchHelper TouchHelper { get; set; }

        internal void Changed() => Rebuild();

        // Attached, the view lays out its rows afresh, as Android's first layout pass after the view is created.
        internal override void DispatchAttachedToWindow()
        {
            if (CurrentAdapter != null) Rebuild();
            base.DispatchAttachedToWindow();
        }

        private void Clear()
        {
            foreach (var holder in iHolders)
            {
                RemoveView(holder.ItemView);
                CurrentAdapter?.OnViewRecycled(holder);
            }
            iHolders.Clear();
        }

        /// <summary>
        /// Drops all holders, then creates and binds one per item and reuses none; AndroidX makes
        /// holders only for visible rows and recycles them.
        /// </summary>
        private void Rebuild()
        {
            Clear();
            var adapter = CurrentAdapter;
            for (var i = 0; i < adapter.ItemCount; i++)
            {
                var holder = adapter.Create(this, i);
                holder.AbsoluteAdapterPosition = i;
                iHolders.Add(holder);
                AddView(holder.ItemView);
            }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) { ItemView = itemView; }
            public View ItemView { get; }
            public int BindingAdapterPosition { get; internal set; } = NoPosition;
            public int AbsoluteAdapterPosition { get; internal set; } = NoPosition;
            public int ItemViewType { get; internal set; }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> Observers = new List<RecyclerView>();

            public abstract int ItemCount { get; }
            public virtual int GetItemViewType(int position) => 0;
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual void OnAttachedToRecyclerView(RecyclerView recyclerView) { }
            public virtual void OnDetachedFromRecyclerView(RecyclerView recyclerView) { }
            public virtual void OnViewRecycled(Java.Lang.Object holder) { }

            /// <summary>
            /// Every notify here rebuilds all rows at once, whatever position or range it names;
            /// AndroidX updates only the named items.
            /// </summary>
            public void NotifyDataSetChanged() => Notify();
            public void NotifyItemChanged(int position) => Notify();
            public void NotifyItemChanged(int position, Java.Lang.Object payload) => Notify();
            public void NotifyItemInserted(int position) => Notify();
            public void NotifyItemRemoved(int position) => Notify();
            public void NotifyItemMoved(int fromPosition, int toPosition) => Notify();
            public void NotifyItemRangeChanged(int positionStart, int itemCount) => Notify();
            public void NotifyItemRangeInserted(int positionStart, int itemCount) => Notify();
            public void NotifyItemRangeRemoved(int positionStart, int itemCount) => Notify();

            internal virtual ViewHolder Create(RecyclerView aParent, int aPosition)
            {
                var type = GetItemViewType(aPosition);
                var holder = OnCreateViewHolder(aParent, type);
                holder.ItemViewType = type;
                holder.BindingAdapterPosition = aPosition;
                OnBindViewHolder(holder, aPosition);
                return holder;
            }

            internal void Notify()
            {
                foreach (var observer in Observers.ToList()) observer.Changed();
            }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public LinearLayoutManager(Context context) { }
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout) { }

        /// <summary>
        /// Empty in this stub, unlike AndroidX, which scrolls to the item at that offset.
        /// </summary>
        public void ScrollToPositionWithOffset(int position, int offset) { }
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        private SpanSizeLookup iLookup;

        public GridLayoutManager(Context context, int spanCount) : base(context) { SpanCount = spanCount; }
        public GridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout) : base(context) { SpanCount = spanCount; }

        public abstract class SpanSizeLookup : Java.Lang.Object
        {
            public abstract int GetSpanSize(int position);
        }

        public virtual int SpanCount { get; set; }

        /// <summary>
        /// The span lookup and span count are stored but place nothing here, unlike AndroidX.
        /// </summary>
        public void SetSpanSizeLookup(SpanSizeLookup spanSizeLookup) => iLookup = spanSizeLookup;
    }

    // Joins adapters one after another; positions are handed to each adapter relative to its own start.
    public class ConcatAdapter : RecyclerView.Adapter
    {
        private readonly RecyclerView.Adapter[] iAdapters;
        private readonly Dictionary<int, RecyclerView.Adapter> iTypes = new Dictionary<int, RecyclerView.Adapter>();

        public ConcatAdapter(params RecyclerView.Adapter[] adapters)
        {
            iAdapters = adapters;
        }

        public override int ItemCount => iAdapters.Sum(a => a.ItemCount);

        /// <summary>
        /// Both throw in this stub, unlike AndroidX, whose ConcatAdapter passes them on to the
        /// inner adapter; rows are made through Create instead.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) => throw new NotSupportedException();
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) => throw new NotSupportedException();

        public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
        {
            foreach (var adapter in iAdapters)
            {
                adapter.Observers.Add(recyclerView);
                adapter.OnAttachedToRecyclerView(recyclerView);
            }
        }

        public override void OnDetachedFromRecyclerView(RecyclerView recyclerView)
        {
            foreach (var adapter in iAdapters)
            {
                adapter.Observers.Remove(recyclerView);
                adapter.OnDetachedFromRecyclerView(recyclerView);
            }
        }

        internal override RecyclerView.ViewHolder Create(RecyclerView aParent, int aPosition)
        {
            foreach (var adapter in iAdapters)
            {
                if (aPosition < adapter.ItemCount)
                {
                    return adapter.Create(aParent, aPosition);
                }
                aPosition -= adapter.ItemCount;
            }
            throw new ArgumentOutOfRangeException(nameof(aPosition));
        }
    }

    public class ItemTouchHelper : Java.Lang.Object
    {
        public const int Up = 1;
        public const int Down = 2;
        public const int Left = 4;
        public const int Right = 8;
        public const int Start = 16;
        public const int ActionStateIdle = 0;
        public const int ActionStateSwipe = 1;
        public const int ActionStateDrag = 2;

        private readonly Callback iCallback;

        public ItemTouchHelper(Callback callback) { iCallback = callback; }

        public RecyclerView AttachedTo { get; private set; }

        public void AttachToRecyclerView(RecyclerView recyclerView)
        {
            if (AttachedTo != null) AttachedTo.TouchHelper = null;
            AttachedTo = recyclerView;
            if (recyclerView != null) recyclerView.TouchHelper = this;
        }

        /// <summary>
        /// A user's drag: a long press picks the row up if the callback lets it move that way, each row passed over
        /// (down, or up when aRows is negative) is a move, the release drops it. False if the row can't be dragged.
        /// </summary>
        internal bool Drag(RecyclerView.ViewHolder aHolder, int aRows)
        {
            var step = Math.Sign(aRows);
            if (((iCallback.GetMovementFlags(AttachedTo, aHolder) >> 16) & (step < 0 ? Up : Down)) == 0) return false;
            iCallback.OnSelectedChanged(aHolder, ActionStateDrag);
            var position = aHolder.AbsoluteAdapterPosition;
            for (var i = 0; i < Math.Abs(aRows); i++)
            {
                var target = AttachedTo.HolderAt(position + step);
                if (target == null || !iCallback.OnMove(AttachedTo, AttachedTo.HolderAt(position), target)) break;
                position += step;
            }
            iCallback.OnSelectedChanged(null, ActionStateIdle);
            return true;
        }

        public abstract class Callback : Java.Lang.Object
        {
            public abstract int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder);
            public abstract bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target);
            public abstract void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction);
            public virtual void OnSelectedChanged(RecyclerView.ViewHolder viewHolder, int actionState) { }
            public virtual void OnChildDraw(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive) { }
            /// <summary>
            /// Only the swipe and drag bytes are set here; AndroidX also puts their union in the
            /// lowest byte, so drag Up|Down with no swipe gives 196608 here but 196611 there.
            /// </summary>
            public static int MakeMovementFlags(int dragFlags, int swipeFlags) => (swipeFlags << 8) | (dragFlags << 16);
        }
    }
}
