using Android.Graphics;
using Android.Runtime;
using AndroidX.RecyclerView.Widget;

namespace bravarex.ViewUtil
{
    /// <summary>
    /// Provides a simplified behavior interface interface for managing drag and drop reorder events
    /// that took place in a RecyclerView.
    /// </summary>
    internal interface IRecyclerViewReorderHandler
    {
        /// <summary>
        /// Gets the available drag directions for the given position.
        /// </summary>
        int GetDragDirectionsFor(int position);

        /// <summary>
        /// Indicates that one item has been moved.
        /// </summary>
        /// <param name="oldPosition">The old position.</param>
        /// <param name="newPosition">The new position.</param>
        bool OnItemMoved(int oldPosition, int newPosition);

        /// <summary>
        /// Called when a drag action starts.
        /// </summary>
        /// <param name="itemPosition">The position of the item being dragged.</param>
        void OnStarted(int itemPosition);

        /// <summary>
        /// Called when the drag ends
        /// </summary>
        void OnStopped();
    }
}
