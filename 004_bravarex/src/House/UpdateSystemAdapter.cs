/*
 * Binds each updatable device view model to an UpdateSystemCellHolder row inflated from
 * update_cell_system. The adapter itself is registered as the click listener for every row.
 */
using Android.Views;
using AndroidX.RecyclerView.Widget;
using bravarex.Core.Configuration.DeviceUpdates.ViewModels;
using bravarex.ViewUtil;

namespace bravarex.House
{
    internal class UpdateSystemAdapter : PeldevioRecyclerViewAdapter<IUpdatableDeviceViewModel>
    {
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // A tap on a device's row updates that device alone.
            var view = this.LayoutInflater!.Inflate(Resource.Layout.update_cell_system, parent, false);
            view.SetOnClickListener(this);
            return new UpdateSystemCellHolder(view);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var updateSystemCell = (holder as UpdateSystemCellHolder)!;
            if (updateSystemCell != null)
            {
                updateSystemCell.ViewModel = this.GetItemAt(position);
                // Requests a new layout pass for the row after a view model is assigned, so the
                // row is measured again for the newly bound content.
                updateSystemCell.ItemView.RequestLayout();
            }
        }
    }
}
