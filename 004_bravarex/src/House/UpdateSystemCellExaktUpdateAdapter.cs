/*
 * Lists one device's exakt updates, with each row showing the update's device id and description.
 * The rows use a plain view holder that keeps no view model.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Core.Common.Configuration.DeviceUpdates.Store;
using bravarex.ViewUtil;

namespace bravarex.House
{
    internal class UpdateSystemCellExaktUpdateAdapter : PeldevioRecyclerViewAdapter<ExaktUpdate>
    {
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new PeldevioRecyclerViewViewHolder(this.LayoutInflater!.Inflate(Resource.Layout.update_cell_exakt_update, parent, false));
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var exaktUpdate = this.GetItemAt(position);
            // A null item leaves the recycled row's texts unchanged from its previous binding.
            if(exaktUpdate != null)
            {
                holder.ItemView!.FindViewById<TextView>(Resource.Id.exakt_update_device_id)!.Text = exaktUpdate.DeviceId;
                holder.ItemView!.FindViewById<TextView>(Resource.Id.exakt_update_description)!.Text = exaktUpdate.Description;
            }
        }
    }
}
