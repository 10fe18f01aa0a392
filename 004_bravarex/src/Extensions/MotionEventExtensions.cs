using Android.Graphics;
using Android.Views;
using CyreTro.Os.App;

namespace bravarex.Extensions
{
    /// <summary>
    /// Converts screen touch coordinates into coordinates inside a view.
    /// </summary>
    internal static class MotionEventExtensions
    {
        /**
         * Handles the case where the destination control is part of a ScrollView, and needs us to add back the original control's
         * top and left co-ordinates. I.e. View's position are relative to their containing parent
         */
        public static PointF GetPointRelativeToControlBounds(this MotionEvent e, Android.Views.View view)
        {
            Do.DebugAssert(e != null, "MotionEvent always assumed to be present.");
            float xPosInTargetControl = e.RawX;
            float yPosInTargetControl = e.RawY;
            // Subtracts each ancestor's offset inside its parent, walking up until the parent is
            // not a View.
            for(Android.Views.View? result = view; result != null; result = result.Parent as Android.Views.View)
            {
                xPosInTargetControl -= result.Left;
                yPosInTargetControl -= result.Top;
                if (result != view)
                {
                    xPosInTargetControl += result.ScrollX;
                    yPosInTargetControl += result.ScrollY;
                }
            }
            return new PointF(xPosInTargetControl, yPosInTargetControl);
        }
    }
}
