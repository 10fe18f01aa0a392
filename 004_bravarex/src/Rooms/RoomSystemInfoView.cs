/*
 * Fills a dialog's fields from the room's system-info view model. Each property change handler
 * writes one text or image into the inflated content. The factory-reset button both shows the
 * acknowledgement count and drives the reset. While there is no content, Show and the image update
 * skip their work.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using bravarex.Core.House.ViewModels.RoomInfo;
using bravarex.Extensions;
using bravarex.ViewUtil;

namespace bravarex.Rooms
{
    /// <summary>
    /// A room's system information, shown in a dialog: its product image, name, model, MAC address,
    /// product id and software version, and its factory reset: the button is tapped as many times as
    /// the reset asks to be acknowledged, then once more to reset.
    /// </summary>
    internal class RoomSystemInfoView : BaseFragment<IRoomSystemInfoViewModel>, IDialogDisplayedContent, View.IOnClickListener
    {
        /// <summary>
        /// The inflated layout, null until OnCreateView; every field lookup goes through it.
        /// </summary>
        private View content;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            content = inflater.Inflate(Resource.Layout.view_room_system_info, container, false);
            content.FindViewById(Resource.Id.RoomSystemInfo_FactoryResetButton).SetOnClickListener(this);
            return content;
        }

        public void OnClick(View v)
        {
            // ExecuteIfAble reports whether the acknowledge command ran. The reset command is
            // tried only when the acknowledge command could not run, so a single button serves
            // both steps.
            if (!ViewModel.CommandAcknowledgeFactoryReset.ExecuteIfAble())
            {
                ViewModel.CommandFactoryReset.ExecuteIfAble();
            }
        }

        private void UpdateFactoryReset()
        {
            // Above zero, the count is passed to the acknowledge string as its format argument, so
            // the button text carries the count. At zero or below, the plain reset text is shown.
            var remaining = ViewModel.RemainingFactoryResetAcknowledges;
            Show(Resource.Id.RoomSystemInfo_FactoryResetButton, remaining > 0
                ? string.Format(Context.GetString(Resource.String.room_factory_reset_acknowledge), remaining)
                : Context.GetString(Resource.String.room_factory_reset));
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(nameof(IRoomSystemInfoViewModel.RoomName), () => Show(Resource.Id.RoomSystemInfo_RoomName, ViewModel.RoomName));
            propertyChangeHandlers.Add(nameof(IRoomSystemInfoViewModel.ModelName), () => Show(Resource.Id.RoomSystemInfo_ModelName, ViewModel.ModelName));
            propertyChangeHandlers.Add(nameof(IRoomSystemInfoViewModel.MacAddress), () => Show(Resource.Id.RoomSystemInfo_MacAddress, ViewModel.MacAddress));
            propertyChangeHandlers.Add(nameof(IRoomSystemInfoViewModel.ProductId), () => Show(Resource.Id.RoomSystemInfo_ProductId, ViewModel.ProductId));
            propertyChangeHandlers.Add(nameof(IRoomSystemInfoViewModel.DavaarVersion), () => Show(Resource.Id.RoomSystemInfo_SoftwareVersion, ViewModel.DavaarVersion));
            propertyChangeHandlers.Add(nameof(IRoomSystemInfoViewModel.ProductImageUri), UpdateProductImage);
            propertyChangeHandlers.Add(nameof(IRoomSystemInfoViewModel.RemainingFactoryResetAcknowledges), UpdateFactoryReset);
        }

        /// <summary>
        /// Writes one label of the content by id; it does nothing until the view has been inflated.
        /// </summary>
        private void Show(int id, string text)
        {
            if (content != null)
            {
                content.FindViewById<TextView>(id).Text = text;
            }
        }

        private void UpdateProductImage()
        {
            content?.FindViewById<ImageView>(Resource.Id.RoomSystemInfo_ProductImage).SetNewImagePath(ViewModel.ProductImageUri, false, Resource.Drawable.product_image_placeholder, Resource.Drawable.product_image_placeholder);
        }

        public string DialogTitle => ViewModel?.PageTitle;

        public Action OnClose => () => ViewModel?.CommandCloseRoomActions?.ExecuteIfAble();
    }
}
