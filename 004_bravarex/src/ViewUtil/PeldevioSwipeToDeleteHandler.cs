/*
 * Swipe handler that lets rows be swiped toward the start edge and passes the swiped position to a
 * caller-supplied delegate. While a row is dragged, it paints an optional coloured background over
 * the uncovered strip and an optional icon near the row's right edge. The static factories build
 * those drawables, tinting the icon white with a SrcAtop filter. The single-argument constructor
 * supplies neither, so nothing is drawn.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace bravarex.ViewUtil
{
    class PeldevioSwipeToDeleteHandler : IRecyclerViewSwipeHandler
    {
        private const int kIconMargin = 10;

        /// <summary>
        /// Zero direction flags; NoSwipeHandler returns this value to disable swiping.
        /// </summary>
        public const int kNoSwipeDirection = 0;

        private readonly Drawable deleteIcon;
        private readonly Drawable backgroundColor;
        private readonly ItemSwipeCallback swipeCallback;

        public PeldevioSwipeToDeleteHandler(ItemSwipeCallback callback)
            : this(callback, null, null)
        {
        }

        public PeldevioSwipeToDeleteHandler(ItemSwipeCallback callback, ColorDrawable swipeBackgroundColour, Drawable deleteIcon)
        {
            this.swipeCallback = callback;
            this.deleteIcon = deleteIcon;
            this.backgroundColor = swipeBackgroundColour;
        }


        #region IRecyclerViewSwipeHandler implementation

        /// <summary>
        /// Virtual so that subclasses can return different swipe directions per position.
        /// </summary>
        public virtual int GetSwipeDirectionsFor(int position)
        {
            return ItemTouchHelper.Start;
        }

        public virtual void OnItemSwiped(int position)
        {
            swipeCallback.Invoke(position);
        }

        public void DrawCustomView(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
        {
            View itemView = viewHolder.ItemView;

            if (backgroundColor != null)
            {
                // The strip runs from the row's right edge back by the swipe distance: with Right
                // 1080 and dX -200 it covers x 880 to 1080.
                backgroundColor.SetBounds(itemView.Right + (int)dX, itemView.Top, itemView.Right, itemView.Bottom);
                backgroundColor.Draw(c);
            }

            if (deleteIcon != null)
            {
                // The icon position does not depend on dX. It sits kIconMargin pixels in from the
                // right edge, and top is computed to centre it vertically: a 100-pixel row with a
                // 48-pixel icon gives top = row top + 26.
                int height = itemView.Height;
                int iconWidth = deleteIcon.IntrinsicWidth;
                int iconHeight = deleteIcon.IntrinsicHeight;

                int left = itemView.Right - kIconMargin - iconWidth;
                int right = itemView.Right - kIconMargin;
                int top = itemView.Top + (height - iconHeight) / 2;
                int bottom = top + iconHeight;

                deleteIcon.SetBounds(left, top + 16, right, bottom);
                deleteIcon.Draw(c);
            }
        }

        public void OnStarted(int itemPosition)
        {
        }

        public void OnStopped()
        {
        }

        #endregion

        #region Static methods



        public static PeldevioSwipeToDeleteHandler CreateWithBackgroundColour(ItemSwipeCallback callback, Android.Graphics.Color backgroundColour)
        {
            var backgroundColor = new ColorDrawable(backgroundColour);
            return new PeldevioSwipeToDeleteHandler(callback, backgroundColor, null);
        }

        public static PeldevioSwipeToDeleteHandler CreateWithBackgroundColourAndIcon(ItemSwipeCallback callback, Android.Graphics.Color backgroundColour, Context context, int iconResourceId)
        {
            var backgroundColor = new ColorDrawable(backgroundColour);
            var icon = context.GetDrawable(iconResourceId);
            // SrcAtop keeps the icon's shape and alpha while replacing its colours with white.
            var colourFilter = new PorterDuffColorFilter(Android.Graphics.Color.White, PorterDuff.Mode.SrcAtop);
            icon.SetColorFilter(colourFilter);
            return new PeldevioSwipeToDeleteHandler(callback, backgroundColor, icon);
        }

        #endregion

        public delegate void ItemSwipeCallback(int position);
    }
}
