/*
 * Supplies the list of recoverable devices: each row is inflated from the update-device item
 * layout and wrapped in a RecoverSystemViewHolder. Binding only hands that row's view model to the
 * holder, which reads its labels and button state from it.
 */
using Android.Views;
using AndroidX.RecyclerView.Widget;
using bravarex.Core.House.ViewModels;
using bravarex.ViewUtil;

namespace bravarex.House
{
    class RecoverSystemAdapter : PeldevioRecyclerViewAdapter<IRecoverableDeviceViewModel>
    {
		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			var view = this.LayoutInflater.Inflate(Resource.Layout.item_updatedevice, parent, false);
			return new RecoverSystemViewHolder(view);
		}

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = (RecoverSystemViewHolder)holder;
            var viewModel = this.GetItemAt(position);

            if(viewHolder != null)
            {
                // Setting ViewModel is the whole binding step; the holder's own update methods
                // fill in the row's widgets.
                viewHolder.ViewModel = viewModel;
            }
		}
	}
}
