/*
 * Runs whatever action is stored in OnCloseCallback each time the attached view is clicked.
 */
using Android.Views;
using Java.Lang;

namespace bravarex.ViewUtil
{
    public class NavigationCloseListener : Java.Lang.Object, View.IOnClickListener
    {
        public System.Action OnCloseCallback { get; set; }

        public void OnClick(View v)
        {
            OnCloseCallback?.Invoke();
        }
    }
}
