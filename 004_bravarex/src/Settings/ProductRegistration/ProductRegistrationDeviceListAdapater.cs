/*
 * Feeds a RecyclerView with registered products. Each row inflates the device list item layout and
 * shows the room name, product name and serial number of one ProductRegistrationInfo. The list
 * starts empty and is only ever replaced as a whole through DeviceList, which asks the
 * RecyclerView to redraw every row.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using bravarex.Core.Settings.ProductRegistration.ViewModels;
using bravarex.ViewUtil;
using garviZo.ResponseModels;
using System;
using System.Collections.Generic;

namespace bravarex.Settings.ProductRegistration {
    internal class ProductRegistrationDeviceListAdapater : RecyclerView.Adapter {
        public ProductRegistrationDeviceListAdapater(Context ctx) {
            this.ctx = ctx;
            // Starts with an empty array, so ItemCount is 0 before any list is assigned.
            this.deviceList = Array.Empty<ProductRegistrationInfo>();
        }

        public IList<ProductRegistrationInfo> DeviceList {
            get => deviceList;
            // Assigning a list announces a full data-set change, so every visible row is rebound.
            // Edits made inside the list after assignment are not announced.
            set {
                deviceList = value;
                NotifyDataSetChanged();
            }
        }

        public override int ItemCount => deviceList.Count;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) => new PeldevioRecyclerViewViewHolder(LayoutInflater.FromContext(ctx).Inflate(Resource.Layout.product_registration_device_list_item, parent, false));

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) {
            var device = deviceList[position];
            holder.ItemView.FindViewById<TextView>(Resource.Id.RoomNameTextView).Text = device.RoomName;
            holder.ItemView.FindViewById<TextView>(Resource.Id.ProductModelTextView).Text = device.ProductName;
            holder.ItemView.FindViewById<TextView>(Resource.Id.SerialNumberTextView).Text = device.SerialNumber;
        }

        private readonly Context ctx;
        private IList<ProductRegistrationInfo> deviceList;
    }
}
