/*
 * Shows one updatable device as a list row: room name, product, image, new firmware version,
 * progress, a nested list of exakt updates and status views that follow the update state. Each
 * displayed field has a handler keyed by the matching view-model property name, and each handler
 * looks up its view in the row when it runs. The constructor wires the nested list once, so the
 * same nested adapter is reused whenever the holder is bound to another device.
 */
using System;
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using Android.Text;
using System.Collections.Generic;
using AndroidX.RecyclerView.Widget;
using bravarex.Core.Configuration.DeviceUpdates.ViewModels;
using Core.Common.Configuration.DeviceUpdates.Store;
using bravarex.Extensions;
using bravarex.ViewUtil;

namespace bravarex.House
{
    internal class UpdateSystemCellHolder : PeldevioRecyclerViewViewHolder<IUpdatableDeviceViewModel>
    {
        private UpdateSystemCellExaktUpdateAdapter adapter;

        public UpdateSystemCellHolder(View itemView) : base(itemView)
        {
            // Each row owns its own exakt-update adapter, and UpdateExaktUpdateList swaps its
            // contents by assigning Collection.
            this.adapter = new UpdateSystemCellExaktUpdateAdapter();
            RecyclerView recycler = itemView.FindViewById<RecyclerView>(Resource.Id.systems_exakt_update_list)!;
            recycler.SetAdapter(this.adapter);
            recycler.SetLayoutManager(new LinearLayoutManager(itemView.Context, LinearLayoutManager.Vertical, false));
        }

        protected override void RegisterPropertyChangeHandlers(global::System.Collections.Generic.IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add($"{nameof(IUpdatableDeviceViewModel.RoomName)}", UpdateRoomName);

            propertyChangeHandlers.Add($"{nameof(IUpdatableDeviceViewModel.ProductId)}", UpdateProductId);
            propertyChangeHandlers.Add($"{nameof(IUpdatableDeviceViewModel.ProductImage)}", UpdateProductImage);
            propertyChangeHandlers.Add($"{nameof(IUpdatableDeviceViewModel.ViewModelState)}", UpdateOnStateChange);
            propertyChangeHandlers.Add($"{nameof(IUpdatableDeviceViewModel.NewFirmwareVersion)}", UpdateNewFirmwareVersion);
            propertyChangeHandlers.Add($"{nameof(IUpdatableDeviceViewModel.ExaktUpdates)}", UpdateExaktUpdateList);
            propertyChangeHandlers.Add($"{nameof(IUpdatableDeviceViewModel.UpdateProgressPercentageString)}", UpdateProgressPercentage);
        }

        private void UpdateRoomName()
        {
            this.ItemView.FindViewById<TextView>(Resource.Id.systems_cell_device_name_text)!.Text = ViewModel.RoomName;
        }

        private void UpdateProductId()
        {
            this.ItemView.FindViewById<TextView>(Resource.Id.systems_cell_product_name)!.Text = ViewModel.ProductId;
        }

        private void UpdateProductImage()
        {
            int placeholder = Resource.Drawable.device_choice_placeholder;
            // The device placeholder is used both while loading and on failure. An empty
            // ProductImage clears any pending load, and a name starting with res: is resolved as a
            // drawable instead.
            this.ItemView.FindViewById<ImageView>(Resource.Id.systems_cell_product_image)!.SetNewImagePath(ViewModel.ProductImage, errorResourceId: placeholder, placeholderResourceId: placeholder);
        }

        private void UpdateProgressPercentage()
        {
            // The resource string is a format template, and the view model's percentage string
            // fills its first slot.
            this.ItemView.FindViewById<TextView>(Resource.Id.systems_cell_progress_percentage_text)!.Text = string.Format(ItemView.Context!.GetString(Resource.String.update_view_progress_percentage), ViewModel.UpdateProgressPercentageString);
        }

        private void UpdateOnStateChange()
        {
            // Update info shows for the update-available states and once the user has
            // requested an update.
            bool showUpdateInfo = ViewModel.ViewModelState == EUpdatableDeviceViewModelState.FirmwareUpdateAvailable || ViewModel.ViewModelState == EUpdatableDeviceViewModelState.ExaktUpdateAvailable || ViewModel.ViewModelState == EUpdatableDeviceViewModelState.CombinedUpdateAvailable || ViewModel.ViewModelState == EUpdatableDeviceViewModelState.Updating;
            this.ItemView.FindViewById(Resource.Id.systems_cell_update_info)!.Visibility = showUpdateInfo ? ViewStates.Visible : ViewStates.Gone;

            // The success icon is visible only in the UpdateSuccess state.
            bool hideSuccessIcon = ViewModel.ViewModelState != EUpdatableDeviceViewModelState.UpdateSuccess;
            this.ItemView.FindViewById(Resource.Id.systems_cell_success_icon)!.Visibility = hideSuccessIcon ? ViewStates.Gone : ViewStates.Visible;

            bool showingUpdateFailed = ViewModel.ViewModelState == EUpdatableDeviceViewModelState.UpdateFailed;
            bool showingContactSupport = ViewModel.ViewModelState == EUpdatableDeviceViewModelState.kShouldContactSupport;
            // Example: UpdateFailed shows the status in the error colour with the update_failure
            // text. kShouldContactSupport shows it in the primary text colour with the
            // contact-support text. Every other state hides it.
            bool hideUnableToUpdate = !(showingUpdateFailed || showingContactSupport);
            TextView? status = this.ItemView.FindViewById<TextView>(Resource.Id.systems_cell_status)!;
            status!.Visibility = hideUnableToUpdate ? ViewStates.Gone : ViewStates.Visible;
            status!.SetTextColor(ContextCompat.GetColorStateList(status.Context!, showingContactSupport ? Resource.Color.colour_primary_text_color : Resource.Color.colour_error_text));
            // The message is formatted with the room name and set even while the label is hidden,
            // so it is already in place when the state changes.
            string error = string.Format(status!.Resources!.GetString(showingContactSupport ? Resource.String.update_failure_contact_support : Resource.String.update_failure), ViewModel.RoomName);
            status.Text = error;
        }

        private void UpdateNewFirmwareVersion()
        {
            // The label joins the localized firmware-version caption and the new version with a
            // single space.
            var firmware = $"{ItemView.Context!.GetString(Resource.String.update_firmware_version)} {ViewModel.NewFirmwareVersion}";
            this.ItemView.FindViewById<TextView>(Resource.Id.systems_cell_new_firmware_version)!.Text = firmware;
        }

        private void UpdateExaktUpdateList()
        {
            if(this.adapter != null)
            {
                this.adapter.Collection = ViewModel!.ExaktUpdates;

                // The whole exakt-update section is hidden when the list is empty and shown once
                // it has at least one entry.
                bool hasExaktUpdates = ViewModel.ExaktUpdates.Count > 0;
                this.ItemView!.FindViewById(Resource.Id.systems_exakt_update_section)!.Visibility = hasExaktUpdates ? ViewStates.Visible : ViewStates.Gone;
            }
        }
    }
}
