using Android.Views;
using AndroidX.Fragment.App;

namespace bravarex.ViewUtil
{
    // Placeholder fragment for a state that has no view of its own: an empty view in the background colour.
    internal class ColouredFragment : Fragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = new View(inflater.Context);
            view.SetBackgroundColor(new Android.Graphics.Color(AndroidX.Core.Content.ContextCompat.GetColor(inflater.Context, Resource.Color.primary_lt_bg)));
            return view;
        }
    }
}
