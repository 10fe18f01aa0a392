/*
 * Base fragment for settings choice screens: it inflates one shared layout with a header label and
 * a vertical recycler list, and obtains the list's adapter from CreateAdapter. Subclasses reach
 * the views and adapter through the protected HeaderLabel, ChoiceList and Adapter properties.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using bravarex.ViewUtil;
using System.ComponentModel;

namespace bravarex.Settings.Application
{
    internal abstract class ApplicationChoiceMenuView<TViewModel, TItem> : BaseFragment<TViewModel> where TViewModel : INotifyPropertyChanged
    {
        protected TextView HeaderLabel { get; private set; }
        protected RecyclerView ChoiceList { get; private set; }
        protected ApplicationChoiceMenuAdapter<TItem> Adapter { get; private set; }

        public sealed override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_settings_application_choice_menu, container, attachToRoot: false);

            HeaderLabel = view.FindViewById<TextView>(Resource.Id.label_settings_chooser_header);
            ChoiceList = view.FindViewById<RecyclerView>(Resource.Id.settings_chooser_recycler);
            // The adapter is created once per fragment instance and reused if the view is inflated
            // again, so CreateAdapter is not called on every inflation.
            Adapter ??= CreateAdapter();
            ChoiceList.SetAdapter(Adapter);
            ChoiceList.SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false));

            return view;
        }

        protected abstract ApplicationChoiceMenuAdapter<TItem> CreateAdapter();
    }
}
