/*
 * Sets a view group's padding to zero on three sides and, at the bottom, to the now-playing bar
 * height dimension; a null view is ignored.
 */
using AndroidX.Core.View;

namespace bravarex.Extensions
{
    internal static class ViewExtensions
    {
        public static void ConfigureNowPlayingBarPadding(this Android.Views.ViewGroup view)
        {
            if (view == null)
            {
                return;
            }

            // GetDimension returns pixels as a float, and the cast drops any fraction.
            var bottomInset = (int)view.Resources.GetDimension(Resource.Dimension.activity_main_now_playing_bar_height);
            view.SetPadding(0, 0, 0, bottomInset);
            view.SetClipToPadding(false); // allow 'overscroll' to continue after main content clipping
        }
    }
}
