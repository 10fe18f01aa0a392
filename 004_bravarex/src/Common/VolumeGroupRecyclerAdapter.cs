/*
 * RecyclerView adapter and view holder for a list of volume zones, one row per controller view
 * model. The adapter inflates each row and, on binding, gives the holder its controller and the
 * parent view model. The holder wires the increment, decrement and mute buttons to the
 * controller's commands. It updates the name, volume text, mute icon, enabled state, selection and
 * indentation through property-change handlers keyed by property name.
 */
using Android.Views;
using bravarex.Extensions;
using bravarex.ViewUtil;
using System;
using System.Collections.Generic;
using Android.Widget;
using bravarex.Core.Common.Volume;
using AndroidX.RecyclerView.Widget;

namespace bravarex.Common
{

    class VolumeZoneViewHolder : PeldevioRecyclerViewViewHolder<IVolumeControllerViewModel>, View.IOnClickListener
    {
        /// <summary>
        /// Used both for click wiring in the constructor and for enabling and disabling in
        /// UpdateVolumeAvailability, so a button added here gets both.
        /// </summary>
        static readonly int[] kButtons =
        {
            Resource.Id.VolumeZoneIncrement,
            Resource.Id.VolumeZoneDecrement,
            Resource.Id.VolumeZoneMute,
        };

        /// <summary>
        /// Every id in kButtons must exist in the row layout; otherwise the null-forgiving lookup
        /// throws.
        /// </summary>
        public VolumeZoneViewHolder(View itemView) : base(itemView)
        {
            foreach (int button in kButtons)
            {
                itemView.FindViewById(button)!.SetOnClickListener(this);
            }
        }

        public IVolumeViewModel? ParentViewModel { get; set; }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add("ControllerText", UpdateControllerName);
            propertyChangeHandlers.Add("Mute", UpdateVolumeIcon);
            propertyChangeHandlers.Add("VolumeText", UpdateVolumeText);
            propertyChangeHandlers.Add("HasVolume", UpdateVolumeAvailability);
            propertyChangeHandlers.Add("IsSelectedVolumeController", UpdateOnSelection);
            propertyChangeHandlers.Add("RoomId", UpdateZonePadding);
        }

        private void UpdateControllerName()
        {
            ItemView!.FindViewById<TextView>(Resource.Id.VolumeZoneControllerName)!.Text = ViewModel?.ControllerText;
        }

        private void UpdateVolumeText()
        {
            ItemView!.FindViewById<TextView>(Resource.Id.VolumeZoneVolumeText)!.Text = ViewModel?.VolumeText;
        }

        private void UpdateVolumeIcon()
        {
            // A missing view model counts as not muted.
            int imageResId = (ViewModel?.Mute ?? false) ? Resource.Drawable.mute_open : Resource.Drawable.unmute;
            ItemView!.FindViewById<ImageView>(Resource.Id.VolumeZoneMuteIcon)!.SetImageResource(imageResId);
        }

        private void UpdateVolumeAvailability()
        {
            // All three buttons are disabled when there is no view model or it has no volume.
            bool enable = ViewModel?.HasVolume ?? false;

            foreach (int index in kButtons)
            {
                ItemView!.FindViewById(index)!.Enabled = enable;
            }
        }

        private void UpdateOnSelection()
        {
            ItemView!.Activated = ViewModel?.IsSelectedVolumeController ?? false;
        }

        /// <summary>
        /// Indentation in dp is 10 as a base, plus 20 for any row after the first, plus 20 for a
        /// zone of a grouped stream. For example, the second row of a grouped stream gets 50 dp,
        /// which is then converted to pixels.
        /// </summary>
        private void UpdateZonePadding()
        {
            int paddingDp = 10; // default padding always applies

            // apply extra padding for subsequent rooms
            paddingDp += BindingAdapterPosition == 0 ? 0 : 20;

            // apply extra padding for zones of grouped streams
            paddingDp += ViewModel!.IsZoneOfGroupedStream ? 20 : 0;

            // issue a single view padding request
            int padding = (int)ItemView!.Context.ConvertDpToPx(paddingDp);
            ItemView!.FindViewById(Resource.Id.VolumeZoneControllerName)!.SetPadding(padding, 0, 0, 0);

            // request the layout, so all our paddings then get applied
            ItemView!.RequestLayout();
        }

        /// <summary>
        /// Clicks do nothing while there is no view model.
        /// </summary>
        public void OnClick(View? v)
        {
            switch (v!.Id)
            {
                case Resource.Id.VolumeZoneDecrement:
                    ViewModel?.CommandRoomVolumeDec.ExecuteIfAble();
                    break;

                case Resource.Id.VolumeZoneIncrement:
                    ViewModel?.CommandRoomVolumeInc.ExecuteIfAble();
                    break;

                case Resource.Id.VolumeZoneMute:
                    ViewModel?.CommandRoomVolumeMute.ExecuteIfAble();
                    break;
            }
        }
    }

    class VolumeGroupRecyclerAdapter : PeldevioRecyclerViewAdapter<IVolumeControllerViewModel>
    {
        public IVolumeViewModel? ParentViewModel { get; set; }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View view = LayoutInflater.Inflate(Resource.Layout.VolumeZoneLayout, parent, false);
            // The adapter itself is the click listener for the row root.
            view.SetOnClickListener(this);
            return new VolumeZoneViewHolder(view);
        }

        /// <summary>
        /// ParentViewModel is assigned before ViewModel. A holder of any other type is left
        /// unbound.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            IVolumeControllerViewModel item = GetItemAt(position);
            VolumeZoneViewHolder? volumeZoneHolder = holder as VolumeZoneViewHolder;

            if (volumeZoneHolder != null)
            {
                volumeZoneHolder.ParentViewModel = ParentViewModel;
                volumeZoneHolder.ViewModel = item;
            }
        }
    }
}
