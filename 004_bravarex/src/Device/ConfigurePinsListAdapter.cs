/*
 * Binds pins to list rows, turns taps on assigned pins into select or deselect commands on
 * ParentViewModel, and reorders pins by drag and drop. A long press on an assigned row starts a
 * drag that carries that row's adapter position. A drop on any row reads that position back and
 * passes both pins to CommandSwap. ParentViewModel must be set before rows are bound or clicked,
 * since binding, selecting and swapping all dereference it without a null check.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Device.ViewModels.Pins;
using bravarex.Core.Pins;
using bravarex.Extensions;
using bravarex.ViewUtil;

namespace bravarex.Device
{
    /// <summary>
    /// The adapter registers itself as the click, long-click and drag listener on every row view it
    /// creates, so one instance handles events for all rows.
    /// </summary>
    internal class ConfigurePinsListAdapter : PeldevioRecyclerViewAdapter<IPin>, View.IOnLongClickListener, View.IOnDragListener
    {
        public IPinConfigurationViewModel ParentViewModel { get; set; }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.Inflate(Resource.Layout.config_pins_list_item, parent, false);
            view.SetOnClickListener(this);
            view.SetOnDragListener(this);
            view.SetOnLongClickListener(this);
            
            return new PeldevioRecyclerViewViewHolder(view);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = GetItemAt(position);
            var view = holder.ItemView;

            // A row with no item at its position is left as it was.
            if (item != null && view != null)
            {
                BindItem(view, item);
            }
        }

        private void BindItem(View view, IPin item)
        {
            // Unassigned rows are made non-clickable and non-focusable so touch does not click
            // them, and OnItemClick also returns early for them.
            view.Clickable = item.IsAssigned;
            view.Focusable = item.IsAssigned;
            // Activated mirrors the view model's selection, which is why OnItemClick rebinds the
            // row after toggling it.
            view.Activated = ParentViewModel.IsItemSelected(item);
            view.FindViewById<TextView>(Resource.Id.Title).Text = item.IsAssigned ? item.Title : view.Context.GetString(Resource.String.unassigned);
            view.FindViewById<TextView>(Resource.Id.Index).Text = item.UIIndex.ToString();
            view.FindViewById(Resource.Id.Shuffled).Visibility = item.IsAssigned && item.IsShuffled ? ViewStates.Visible : ViewStates.Gone;

            var artworkView = view.FindViewById<ImageView>(Resource.Id.Artwork);

            if (artworkView != null)
            {
                // Rows are recycled, so the assigned branch clears the blank-tile background and
                // the unassigned branch sets it; without both, a reused row keeps the previous
                // pin's look.
                if (item.IsAssigned)
                {
                    // Artwork whose URI contains this text is tinted and fitted inside the tile
                    // keeping its aspect ratio; other artwork is untinted and stretched to fill
                    // the tile.
                    var isExternalUrl = item.ArtworkUri.Contains("pins.external");

                    artworkView.ImageTintList = isExternalUrl ? artworkView.Context.GetColorStateList(Resource.Color.pins_view_artwork_image_tint) : null;
                    artworkView.SetScaleType(isExternalUrl ? ImageView.ScaleType.FitCenter : ImageView.ScaleType.FitXy);
                    artworkView.SetBackgroundColor(Color.Transparent);

                    artworkView.SetNewImagePath(item.ArtworkUri, false, Resource.Drawable.pins_blank_tile, Resource.Drawable.pins_blank_tile);
                }
                else
                {
                    artworkView.SetNewImagePath(null, false, Resource.Drawable.pins_blank_tile, Resource.Drawable.pins_blank_tile);
                    artworkView.SetBackgroundResource(Resource.Color.pins_blank_tile_background);
                }
            }
        }

        protected override void OnItemClick(int position, View view, IPin item)
        {
            if (!item.IsAssigned)
            {
                return;
            }

            if (ParentViewModel.IsItemSelected(item))
            {
                ParentViewModel.CommandMultipleDeselect.ExecuteIfAble(item);
            }
            else
            {
                ParentViewModel.CommandMultipleSelect.ExecuteIfAble(item);
            }

            // Rebinding the row applies the new selection to its Activated state.
            NotifyItemChanged(position);
        }

        /// <summary>
        /// Every action other than a drop returns true, so this row keeps getting events for the
        /// rest of the drag; Android delivers the drop only to views that accepted the drag-start
        /// event.
        /// </summary>
        public bool OnDrag(View view, DragEvent e)
        {
            if (e.Action == DragAction.Drop)
            {
                // LocalState is the boxed position set in OnLongClick; anything else yields -1 and
                // the drop is refused.
                var sourceIndex = (e.LocalState as Java.Lang.Integer)?.IntValue() ?? -1;

                if (sourceIndex == -1)
                {
                    return false;
                }

                var viewHolder = ParentRecyclerView.FindContainingViewHolder(view);

                if (viewHolder == null)
                {
                    return false;
                }

                // -1 is RecyclerView.NoPosition, returned when the row currently has no adapter
                // position.
                var targetIndex = viewHolder.BindingAdapterPosition;

                if (targetIndex == -1)
                {
                    return false;
                }

                // Example: pressing the row at position 3 and dropping it on position 0 passes
                // (pin 3, pin 0) to CommandSwap, and its result becomes the drop result. Only the
                // source is checked for assignment, in OnLongClick, so the target may be an
                // unassigned pin.
                var source = GetItemAt(sourceIndex);
                var target = GetItemAt(targetIndex);

                return ParentViewModel.CommandSwap.ExecuteIfAble((source, target));
            }

            return true;
        }

        public bool OnLongClick(View v)
        {
            var viewHolder = ParentRecyclerView.FindContainingViewHolder(v);
            var item = viewHolder == null ? null : GetItemAt(viewHolder.BindingAdapterPosition);

            // Returning false means no drag starts and the long press is not consumed.
            if (viewHolder == null || item == null || !item.IsAssigned)
            {
                return false;
            }

            var shadowBuilder = new View.DragShadowBuilder(viewHolder.ItemView);
            // The position is boxed as a Java Integer because drag local state must be a Java
            // object; no ClipData is passed and flags are 0, so the drag stays local to the app.
            return viewHolder.ItemView.StartDragAndDrop(null, shadowBuilder, new Java.Lang.Integer(viewHolder.BindingAdapterPosition), 0);
        }
    }
}
