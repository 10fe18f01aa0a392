using Android.OS;
using Android.Widget;

namespace bravarex.Extensions
{
    /// <summary>
    /// Sets progress with animation where the platform allows it.
    /// </summary>
    internal static class ProgressBarExtensions
    {
        public static void SetProgressCompat(this ProgressBar progressBar, int newValue, bool animated)
        {
            if(progressBar == null)
            {
                return;
            }

            /* Animated versions only available API 24 and above */
            if((int)Build.VERSION.SdkInt > (int)BuildVersionCodes.M)
            {
                progressBar.SetProgress(newValue, animated);
            }
            else
            {
                /* Note we need to set 100% progress (e.g. completing a task)
                 */
                int progressIncrement = progressBar.Progress - newValue;
                progressBar.IncrementProgressBy(-progressIncrement);
            }
        }
    }
}
