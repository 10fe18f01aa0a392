using Android.Views;
using AndroidX.RecyclerView.Widget;
using bravarex.Core.Pins;
using bravarex.Extensions;
using bravarex.ViewUtil;

namespace bravarex.Device
{
    /// <summary>
    /// One row per pin slot: its artwork, number and title, "Unassigned" for an empty slot; a click runs
    /// OnItemClickCommand with the pin.
    /// </summary>
    internal class PinsListAdapter : PeldevioRecyclerViewAdapter<IPin>
    {
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.Inflate(Resource.Layout.config_pins_list_item, parent, false);
            view.SetOnClickListener(this);
            return new PeldevioRecyclerViewViewHolder(view);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = GetItemAt(position);
            var view = holder.ItemView;

            if (item != null && view != null)
            {
                view.FindViewById<TextView>(Resource.Id.Index).Text = item.UIIndex.ToString();
                view.FindViewById<TextView>(Resource.Id.Title).Text = item.IsAssigned ? item.Title : view.Context.GetString(Resource.String.unassigned);
                // An empty slot, or a pin whose artwork can't be loaded, shows the blank tile.
                view.FindViewById<ImageView>(Resource.Id.Artwork).SetNewImagePath(item.IsAssigned ? item.ArtworkUri : null, false, Resource.Drawable.pins_blank_tile, Resource.Drawable.pins_blank_tile);
            }
        }
    }
}
