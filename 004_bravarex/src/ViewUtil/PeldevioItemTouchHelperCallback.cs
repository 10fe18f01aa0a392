using Android.Graphics;
using AndroidX.RecyclerView.Widget;
using CyreTro.Os.App;
using System;

namespace bravarex.ViewUtil
{
    // Peldevio implementation of item touch helper. Can show additional swipe info when coping recyclerviews.
    internal class PeldevioItemTouchHelperCallback : ItemTouchHelper.Callback
    {
        public static ItemTouchHelper CreateTouchHelper(bool hasAdapterAHeader, IRecyclerViewReorderHandler reorderHandler, IRecyclerViewSwipeHandler swipeHandler)
        {
            return new ItemTouchHelper(new PeldevioItemTouchHelperCallback(hasAdapterAHeader, reorderHandler, swipeHandler));
        }


        public PeldevioItemTouchHelperCallback(bool hasAdapterAHeader, IRecyclerViewReorderHandler reorderHandler, IRecyclerViewSwipeHandler swipeHandler)
        {
            this.hasAdapterAHeader = hasAdapterAHeader;
            this.reorderHandler = reorderHandler;
            this.swipeHandler = swipeHandler;
        }

        private enum EState
        {
            Idle,
            Dragging,
            Swipping
        }

        // On drag or swipe state changed: Should not allow both to happen.
        // We allow overriding so that certain cells can show certain states.
        public override void OnSelectedChanged(RecyclerView.ViewHolder viewHolder, int actionState)
        {
            var oldState = state;

            // Positions fall back to -1 when there is no holder, which ItemTouchHelper passes in
            // when returning to idle.
            var bindingPosition = viewHolder?.BindingAdapterPosition ?? -1;
            var absolutePosition = viewHolder?.AbsoluteAdapterPosition ?? -1;

            // We don't support a header. Ignore if we have one and have selected teh header only.
            if (hasAdapterAHeader && absolutePosition == 0)
            {
                return;
            }

            // The switch has no default arm and throws SwitchExpressionException for any other
            // action state.
            var newState = actionState switch
            {
                ItemTouchHelper.ActionStateIdle => EState.Idle,
                ItemTouchHelper.ActionStateDrag => EState.Dragging,
                ItemTouchHelper.ActionStateSwipe => EState.Swipping,
            };

            // No change
            if (oldState == newState)
            {
                return;
            }

            // The state is updated before the handlers are called, so OnChildDraw sees the new
            // state during the callbacks.
            state = newState;

            // Fix handlers for now state
            switch (oldState)
            {
                case EState.Idle:
                    {
                        if (newState == EState.Dragging)
                        {
                            reorderHandler.OnStarted(bindingPosition);
                        }
                        else if (newState == EState.Swipping)
                        {
                            swipeHandler.OnStarted(bindingPosition);
                        }

                        break;
                    }

                case EState.Dragging:
                    {
                        // A direct switch from drag to swipe stops the reorder handler before
                        // starting the swipe handler, so the two handlers are never active
                        // together.
                        reorderHandler.OnStopped();

                        if (newState == EState.Swipping)
                        {
                            swipeHandler.OnStarted(bindingPosition);
                        }

                        break;
                    }


                case EState.Swipping:
                    {
                        // Leaving a swipe always calls OnStopped, even when moving straight to a
                        // drag.
                        swipeHandler.OnStopped();

                        if (newState == EState.Dragging)
                        {
                            reorderHandler.OnStarted(bindingPosition);
                        }

                        break;
                    }
            }
        }

        // Returns our movement flags. We call the handlers to determine at runtime what is allowed on a cell by cell basis.
        public override int GetMovementFlags(RecyclerView p0, RecyclerView.ViewHolder p1)
        {
            var dragFlags = 0;
            var swipeFlags = 0;

            // Don't move or swipe header.
            if (!hasAdapterAHeader || p1.AbsoluteAdapterPosition != 0)
            {
                // The handlers get the position in the binding adapter, not the absolute one, so a
                // header does not shift their indexes.
                var absolutePosition = p1.BindingAdapterPosition;

                dragFlags = reorderHandler.GetDragDirectionsFor(absolutePosition);
                swipeFlags = swipeHandler.GetSwipeDirectionsFor(absolutePosition);
            }

            return MakeMovementFlags(dragFlags, swipeFlags);
        }

        // Called when drag state changes. Can return false if invalid. In that case the helper will not perform the reorder animation.
        public override bool OnMove(RecyclerView p0, RecyclerView.ViewHolder p1, RecyclerView.ViewHolder p2)
        {
            Do.Assert(!(hasAdapterAHeader && p1.AbsoluteAdapterPosition == 0), "We don't support moving header entries");

            var oldPosition = p1.BindingAdapterPosition;
            var newPosition = p2.BindingAdapterPosition;

            // A false result makes ItemTouchHelper skip the move animation, so the handler decides
            // whether the drop is accepted.
            return reorderHandler.OnItemMoved(oldPosition, newPosition);
        }

        // Called when a swipe completes. Should have a custom view showing what to do.
        public override void OnSwiped(RecyclerView.ViewHolder p0, int p1)
        {
            Do.Assert(!(hasAdapterAHeader && p0.AbsoluteAdapterPosition == 0), "We don't support swiping header entries");

            var pos = p0.BindingAdapterPosition;

            // The handler must remove or restore the item itself; ItemTouchHelper leaves the
            // swiped view off screen until the adapter is notified.
            swipeHandler.OnItemSwiped(pos);
        }

        // Called to draw a custom view. Default behaviour draws a red panel that underly the item that's been dragged away.
        // We instead call to the swipe handler so that it can draw things the way it wants
        public override void OnChildDraw(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX,
            float dY, int actionState, bool isCurrentlyActive)
        {
            // The base call still moves the view by dX and dY. The custom drawing is layered on
            // top and only while swiping.
            base.OnChildDraw(c, recyclerView, viewHolder, dX, dY, actionState, isCurrentlyActive);

            if (state == EState.Swipping)
            {
                swipeHandler.DrawCustomView(c, recyclerView, viewHolder, dX, dY, actionState, isCurrentlyActive);
            }
        }

        readonly bool hasAdapterAHeader;
        readonly IRecyclerViewSwipeHandler swipeHandler;
        readonly IRecyclerViewReorderHandler reorderHandler;
        
        EState state = EState.Idle;
    }

    // Standard reorder handler that simply processes OnItemMoved calls. 
    // Returns true if reorder is valid (by default)
    internal class PeldevioReorderHandler : IRecyclerViewReorderHandler
    {
        /// <summary>
        /// Zero means no direction flags, which disables dragging for that position.
        /// </summary>
        public const int kNoDragDirection = 0;

        public PeldevioReorderHandler(ReorderCallback reorderCallback)
        {
            this.reorderCallback = reorderCallback;
        }


        public delegate bool ReorderCallback(int oldPosition, int newPosition);

        readonly ReorderCallback reorderCallback;

        public virtual int GetDragDirectionsFor(int position)
        {
            // Every row can be dragged vertically by default; override this to restrict rows one
            // by one.
            return ItemTouchHelper.Up | ItemTouchHelper.Down;
        }

        // Return true if the reorder is valid in your view as the old position and the new position.
        public virtual bool OnItemMoved(int oldPosition, int newPosition)
        {
            return reorderCallback(oldPosition, newPosition);
        }

        public virtual void OnStarted(int itemPosition)
        {
        }

        public virtual void OnStopped()
        {
        }
    }

    // Reorder handler that disables all reorderding. 
    // Useful if you want to
    // A) not register any handlers at all
    // B) Not have to worry about extra overrides if you actually want to use the swipe handler
    internal class NoReorderHandler : IRecyclerViewReorderHandler
    {
        public int GetDragDirectionsFor(int position)
        {
            return PeldevioReorderHandler.kNoDragDirection;
        }

        public bool OnItemMoved(int oldPosition, int newPosition)
        {
            // Never reached in normal use, because GetDragDirectionsFor returns no directions and
            // a drag cannot start.
            throw new NotSupportedException("Reorder not supported by this recycler view.");
        }

        public void OnStarted(int itemPosition)
        {
        }

        public void OnStopped()
        {
        }
    }
}
