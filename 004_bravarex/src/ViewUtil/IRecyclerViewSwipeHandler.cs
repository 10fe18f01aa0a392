using Android.Graphics;
using AndroidX.RecyclerView.Widget;

namespace bravarex.ViewUtil
{
    /// <summary>
    /// Provides a simplified behavior interface interface for managing swipe events
    /// that took place in a RecyclerView.
    /// </summary>
    internal interface IRecyclerViewSwipeHandler
    {
        /// <summary>
        /// Gets the swipe directions available at the current position.
        /// </summary>
        int GetSwipeDirectionsFor(int position);

        /// <summary>
        /// Signals that one item has been swiped.
        /// </summary>
        /// <param name="position">The position of the swiped item.</param>
        void OnItemSwiped(int position);

        /// <summary>
        /// Called when a swipe action starts.
        /// </summary>
        /// <param name="itemPosition">The position of the swiped item.</param>
        void OnStarted(int itemPosition);

        /// <summary>
        /// Called when the swipe ends.
        /// </summary>
        void OnStopped();

        /// <summary>
        /// Gets called when we draw each item in <see cref="IRecyclerViewSwipeHandler"/>.
        /// This is called before the item is actually displayed.
        /// This is capable of being overriden by items to provide custom decoration.
        /// </summary>
        /// <param name="c">The canvas to draw in.</param>
        /// <param name="recyclerView">The recyclerView in which the draw is happening.</param>
        /// <param name="viewHolder">The holder for the inividual item view this is drawing.</param>
        /// <param name="dX">The change in X of the item being dragged.</param>
        /// <param name="dY">The change in Y of the item being dragged.</param>
        /// <param name="actionState">The current action state.</param>
        /// <param name="isCurrentlyActive">Whether the state is currently active or not.</param>
        void DrawCustomView(Canvas? c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive);
    }
}
