/*
 * Row holder for one cloud-association item. It shows name, serial, room, image, a
 * can-not-associate message, a spinner and an add/remove action icon. Tapping the action view runs
 * the item's AssociationCommand. Each property change maps to an update method that finds its view
 * in ItemView on every call rather than caching it, and skips when the view is absent. Two pairs
 * of properties share one handler, so a change to either member of a pair refreshes both of its
 * views.
 */
using System;
using Android.Views;
using Android.Widget;
using bravarex.Core.Settings.Account.ViewModels;
using bravarex.Extensions;
using bravarex.ViewUtil;

namespace bravarex.Settings.Account
{
    class ProductListItemViewHolder : PeldevioRecyclerViewViewHolder<ICloudAssociationItemViewModel>, View.IOnClickListener
    {
        public ProductListItemViewHolder(View itemView) : base(itemView)
        {
            var viewLayout = itemView.FindViewById(Resource.Id.settings_product_item);
            // If the layout lacks this view, no click listener is set and the row cannot trigger
            // the command.
            viewLayout?.SetOnClickListener(this);
        }

        protected override void RegisterPropertyChangeHandlers(System.Collections.Generic.IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(nameof(this.ViewModel.ProductName), this.UpdateProductName);
            // The Id property is what appears in the serial field.
            propertyChangeHandlers.Add(nameof(this.ViewModel.Id), this.UpdateProductSerial);
            propertyChangeHandlers.Add(nameof(this.ViewModel.Room), this.UpdateRoomName);
            propertyChangeHandlers.Add(nameof(this.ViewModel.ImageUrl), this.UpdateProductImage);
            // This key and the next share UpdateCanNotAssociate, so visibility and text are both
            // rewritten whichever one changes.
            propertyChangeHandlers.Add(nameof(this.ViewModel.IsCanNotAssociateMessageVisible), this.UpdateCanNotAssociate);
            propertyChangeHandlers.Add(nameof(this.ViewModel.AssociateMessageText), this.UpdateCanNotAssociate);
            propertyChangeHandlers.Add(nameof(this.ViewModel.IsSpinnerVisible), this.UpdateSpinner);
            // This key and the next share UpdateAssociationCommand, so availability and icon are
            // refreshed together.
            propertyChangeHandlers.Add(nameof(this.ViewModel.IsAssociationCommandAvailable), this.UpdateAssociationCommand);
            propertyChangeHandlers.Add(nameof(this.ViewModel.PermittedAction), this.UpdateAssociationCommand);
        }

        public void OnClick(View v)
        {
            // Only the view that owns the listener triggers the command.
            if (v.Id == Resource.Id.settings_product_item)
            {
                this.ViewModel.AssociationCommand.ExecuteIfAble();
            }
        }

        private void UpdateProductName()
        {
            var productName = this.ItemView.FindViewById<TextView>(Resource.Id.settings_product_title);
            if (productName != null)
            {
                productName.Text = this.ViewModel.ProductName;
            }
        }

        private void UpdateProductSerial()
        {
            var productSerial = this.ItemView.FindViewById<TextView>(Resource.Id.settings_product_serial);
            if (productSerial != null)
            {
                productSerial.Text = this.ViewModel.Id;
            }
        }

        private void UpdateRoomName()
        {
            var roomName = this.ItemView.FindViewById<TextView>(Resource.Id.settings_product_room);
            if (roomName != null)
            {
                roomName.Text = this.ViewModel.Room;
            }
        }

        private void UpdateProductImage()
        {
            var productImage = this.ItemView.FindViewById<ImageView>(Resource.Id.settings_product_image);
            if (productImage != null)
            {
                productImage.SetNewImagePath(this.ViewModel.ImageUrl, false,
                    Resource.Drawable.ic_speaker_full_dark, Resource.Drawable.no_image_overview_list);
            }
        }

        private void UpdateCanNotAssociate()
        {
            var layout = this.ItemView.FindViewById(Resource.Id.settings_product_error_message);
            if (layout != null)
            {
                // When hidden, the message box is Gone and takes no space. Its text is still set
                // below either way.
                layout.Visibility = this.ViewModel.IsCanNotAssociateMessageVisible ? ViewStates.Visible : ViewStates.Gone;
            }

            var errorMessage = this.ItemView.FindViewById<TextView>(Resource.Id.settings_product_error_message_display);
            if (errorMessage != null)
            {
                errorMessage.Text = this.ViewModel.AssociateMessageText;
            }
        }

        private void UpdateSpinner()
        {
            var spinner = this.ItemView.FindViewById(Resource.Id.setting_product_spinner);
            if (spinner != null)
            {
                // Invisible rather than Gone keeps the spinner's space, so the row does not shift
                // when it toggles.
                spinner.Visibility = this.ViewModel.IsSpinnerVisible ? ViewStates.Visible : ViewStates.Invisible;
            }
        }

        private void UpdateAssociationCommand()
        {
            // The click target and the icon are the same view. With IsAssociationCommandAvailable
            // false it is Gone and cannot be tapped. If this id is not an ImageView, the generic
            // lookup fails.
            var associationCommand = this.ItemView.FindViewById<ImageView>(Resource.Id.settings_product_item);
            if (associationCommand != null)
            {
                associationCommand.Visibility = this.ViewModel.IsAssociationCommandAvailable ? ViewStates.Visible : ViewStates.Gone;
                // Any PermittedAction other than Remove or Add leaves the icon as it was, which on
                // a recycled row may be the previous item's icon.
                switch (this.ViewModel.PermittedAction)
                {
                    case ECloudAssociationItemAction.Remove:
                        associationCommand.SetImageResource(Resource.Drawable.ic_remove);
                        break;
                    case ECloudAssociationItemAction.Add:
                        associationCommand.SetImageResource(Resource.Drawable.ic_play_arrow);
                        break;
                }
            }
        }
    }
}
