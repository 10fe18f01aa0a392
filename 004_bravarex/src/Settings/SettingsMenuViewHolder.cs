/*
 * Binds settings menu items to list cells. SettingsMenuAdapter inflates cell_settings_menuitem for
 * each holder and makes itself the holder's click listener. It binds by assigning the item as the
 * holder's ViewModel and clears that on recycle. The holder registers handlers for Title, ItemType
 * and BadgeCount so that each of those item properties updates its own part of the cell.
 */
using System;
using System.Collections.Generic;

using Android.Views;
using Android.Widget;

using bravarex.Core.Settings;
using bravarex.ViewUtil;

namespace bravarex.Settings
{
    internal class SettingsMenuItemViewHolder : PeldevioRecyclerViewViewHolder<ISettingsMenuItem>
    {
        public SettingsMenuItemViewHolder(View itemView)
            : base(itemView)
        {
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(nameof(ISettingsMenuItem.Title), UpdateTitle);
            propertyChangeHandlers.Add(nameof(ISettingsMenuItem.ItemType), UpdateIcons);
            propertyChangeHandlers.Add(nameof(ISettingsMenuItem.BadgeCount), UpdateBadge);
        }

        private void UpdateTitle()
        {
            // TextViewTitle is not null-checked, so every cell layout must contain it.
            ItemView.FindViewById<TextView>(Resource.Id.TextViewTitle).Text = ViewModel.Title;
        }

        private void UpdateIcons()
        {
            // OpensExternally shows the chevron icon, and every other type shows the navigate-next
            // icon. Plain hides the icon with Invisible, which keeps its space so titles stay
            // aligned.
            int icon = ViewModel.ItemType == ESettingsMenuItemType.OpensExternally ? Resource.Drawable.svg_ic_chevron_right_24dp : Resource.Drawable.svg_ic_navigate_next_24dp;
            var viewState = ViewModel.ItemType == ESettingsMenuItemType.Plain ? ViewStates.Invisible : ViewStates.Visible;

            var view = ItemView.FindViewById<ImageView>(Resource.Id.ImageViewNav);
            view.SetImageResource(icon);
            view.Visibility = viewState;
        }

        private void UpdateBadge()
        {
            var badge = ItemView.FindViewById<TextView>(Resource.Id.LabelHeaderBadge);
            // The badge is optional in the layout, and cells without one are skipped.
            if (badge != null)
            {
                // A count of 0 or less hides the badge. The text is still set, so a count of 3
                // shows a visible "3".
                badge.Visibility = ViewModel.BadgeCount > 0 ? ViewStates.Visible : ViewStates.Invisible;
                badge.Text = ViewModel.BadgeCount.ToString();
            }
        }
    }

    internal class SettingsMenuAdapter : PeldevioRecyclerViewAdapter<ISettingsMenuItem>
    {
        public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // inflate layout and provide viewholder
            View itemView = LayoutInflater.Inflate(Resource.Layout.cell_settings_menuitem, parent, false);
            var viewHolder = new SettingsMenuItemViewHolder(itemView);

            // The holder, not the adapter, attaches the listener, so clicks reach this adapter for
            // each created holder.
            viewHolder.SetOnClickListener(this);

            return viewHolder;
        }

        public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int position)
        {
            ISettingsMenuItem item = GetItemAt(position);
            SettingsMenuItemViewHolder itemHolder = holder as SettingsMenuItemViewHolder;

            // A holder of any other type is left unbound.
            if (itemHolder != null)
                itemHolder.ViewModel = item;
        }

        public override void OnViewRecycled(Java.Lang.Object holder)
        {
            SettingsMenuItemViewHolder itemHolder = holder as SettingsMenuItemViewHolder;

            // Clearing the ViewModel drops the holder's link to its old item before the holder is
            // reused for another position.
            if (itemHolder != null)
                itemHolder.ViewModel = null;
        }
    }
}
