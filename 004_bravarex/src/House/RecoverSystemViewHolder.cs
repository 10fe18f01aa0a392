/*
 * Shows one recoverable device as a list row and turns taps on its recover button into the view
 * model's recover command. The constructor wires the click listener on the button.
 * RegisterPropertyChangeHandlers maps each view-model property name to a small method that
 * refreshes one widget, and each of those methods finds its widget by resource id when it is
 * called. While IsRecovering is true the button is disabled and a progress indicator is visible.
 */
using System;
using System.Collections.Generic;
using Android.Util;
using Android.Views;
using Android.Widget;
using bravarex.Core.House.ViewModels;
using bravarex.Extensions;
using bravarex.ViewUtil;
using MvvmCross.Commands;

namespace bravarex.House
{
    class RecoverSystemViewHolder : PeldevioRecyclerViewViewHolder<IRecoverableDeviceViewModel>, View.IOnClickListener
    {
        public RecoverSystemViewHolder(View itemView) : base(itemView)
        {
            itemView.FindViewById(Resource.Id.button_recover).SetOnClickListener(this);
        }

        /// <summary>
        /// Keys come from nameof so they match the view model's property names exactly; each
        /// property maps to one updater, and Dictionary.Add throws if a name is registered twice.
        /// </summary>
        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(nameof(ViewModel.ProductId), this.UpdateProductId);
            propertyChangeHandlers.Add(nameof(ViewModel.ModelName), this.UpdateModelName);
            propertyChangeHandlers.Add(nameof(ViewModel.RoomName), this.UpdateRoomName);
            propertyChangeHandlers.Add(nameof(ViewModel.IsRecovering), this.UpdateIsRecovering);
            propertyChangeHandlers.Add(nameof(ViewModel.ButtonText), this.UpdateButtonText);
            propertyChangeHandlers.Add(nameof(ViewModel.UpdateMessage), this.UpdateMessage);
        }

        private void UpdateProductId()
        {
            this.SetLabelText(Resource.Id.label_productid, this.ViewModel.ProductId);
        }

        private void UpdateModelName()
        {
            this.SetLabelText(Resource.Id.label_modelid, this.ViewModel.ModelName);
        }

        private void UpdateRoomName()
        {
            this.SetLabelText(Resource.Id.label_room, this.ViewModel.RoomName);
        }

        private void UpdateButtonText()
        {
            var button = this.ItemView.FindViewById<Button>(Resource.Id.button_recover);

            if(button != null)
            {
                button.Text = this.ViewModel.ButtonText;
            }
        }

        /// <summary>
        /// Both widgets follow the same flag: IsRecovering true disables the button and shows the
        /// progress indicator, and false re-enables the button and removes the indicator from the
        /// layout (Gone rather than Invisible).
        /// </summary>
        private void UpdateIsRecovering()
        {
            var button = this.ItemView?.FindViewById(Resource.Id.button_recover);
            var progressBar = this.ItemView?.FindViewById(Resource.Id.progressIndicator);

            if(button != null)
            {
                button.Enabled = !this.ViewModel.IsRecovering;
            }

            if(progressBar != null)
            {
                progressBar.Visibility = this.ViewModel.IsRecovering ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        private void UpdateMessage()
        {
            this.SetLabelText(Resource.Id.label_update_message, this.ViewModel.UpdateMessage);
        }

        /// <summary>
        /// The id check means only the recover button triggers the command; the null-conditional
        /// calls skip it when no view model or command is bound.
        /// </summary>
        public void OnClick(View v)
        {
            if(v.Id == Resource.Id.button_recover)
            {
				this.ViewModel?.CommandRecoverDevice?.ExecuteIfAble();
			}
		}


        /// <summary>
        /// Used by the text updaters: finds the label by id on each call and skips the write if the
        /// row has no such TextView, while a null value is passed straight to Text.
        /// </summary>
        private void SetLabelText(int labelId, string value)
        {
            var labelView = this.ItemView?.FindViewById<TextView>(labelId);

            if(labelView != null)
            {
                labelView.Text = value;
            }
        }
    }
}
