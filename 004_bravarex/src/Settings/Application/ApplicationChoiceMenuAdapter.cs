/*
 * Base adapter for settings choice lists: row creation is fixed here, inflating the shared
 * choice-menu item and making the adapter itself each row's click listener, while subclasses
 * supply only binding.
 */
using Android.Runtime;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using bravarex.ViewUtil;

namespace bravarex.Settings.Application
{
    internal abstract class ApplicationChoiceMenuAdapter<TItem> : PeldevioRecyclerViewAdapter<TItem>
    {
        public sealed override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, [GeneratedEnum] int viewType)
        {
            View view = LayoutInflater.Inflate(Resource.Layout.fragment_settings_application_choice_menu_item, parent, attachToRoot: false);
            view.SetOnClickListener(this);
            return new PeldevioRecyclerViewViewHolder(view);
        }
    }
}
