/*
 * RecyclerView adapter for cloud-association items. Each row is inflated from the product list
 * item layout into a ProductListItemViewHolder. Binding hands the item's view model to the holder,
 * whose own property handlers then update the row's views.
 */
using Android.Views;
using bravarex.Core.Settings.Account.ViewModels;
using bravarex.ViewUtil;
using AndroidX.RecyclerView.Widget;

namespace bravarex.Settings.Account
{
    class ProductListAdapter : PeldevioRecyclerViewAdapter<ICloudAssociationItemViewModel>
    {
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = this.LayoutInflater.Inflate(Resource.Layout.settings_product_list_item, parent, false);
            return new ProductListItemViewHolder(view);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var productViewModel = this.GetItemAt(position);
            var holderViewModel = holder as PeldevioRecyclerViewViewHolder<ICloudAssociationItemViewModel>;
            // If GetItemAt yields null or the holder is of another type, binding is skipped and
            // the row keeps whatever it showed before.
            if (productViewModel == null || holderViewModel == null)
            {
                return;
            }

            holderViewModel.ViewModel = productViewModel;
        }
    }
}
