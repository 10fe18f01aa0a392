/*
 * Two fixed fragments that BaseEndpointFragment shows for the loading and empty endpoint states.
 * Each inflates a layout and sets its label from a string resource, with no view model involved.
 */
using AndroidX.Fragment.App;
using Android.Views;
using Android.Widget;
using Android.OS;

namespace bravarex.Browse
{
    class EndpointLoadingView : Fragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.endpoint_item_loading, container, false);
            var label = view.FindViewById<TextView>(Resource.Id.MediaprovidertabLoadingLabel);
            label.SetText(Resource.String.Loadingmediaproviders);
            return view;
        }
    }

    class EndpointEmptyView : Fragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.generic_empty_with_header, container, false);

            // The shared layout also holds a problem label and an icon placeholder. Both are
            // hidden so only the empty message shows.
            view.FindViewById(Resource.Id.ProblemAndSolutionsLabel).Visibility = ViewStates.Gone;
            view.FindViewById(Resource.Id.ProblemIconPlaceholder).Visibility = ViewStates.Gone;

            var label = view.FindViewById<TextView>(Resource.Id.EmptyLabel);
            label.SetText(Resource.String.nocontent);

            return view;
        }
    }
}
