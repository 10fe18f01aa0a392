/*
 * Single-row adapter that shows a fixed connected-devices header. The row is a TextView built in
 * code with 10 dp horizontal padding. Binding is empty because the text never changes.
 */
using Android.Views;
using Android.Widget;
using bravarex.Extensions;
using bravarex.ViewUtil;
using AndroidX.RecyclerView.Widget;

namespace bravarex.Settings.Account
{
    class ProductListHeaderAdapter : RecyclerView.Adapter
    {
        public override int ItemCount => 1;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = new TextView(parent.Context);
            // 10 dp is converted to pixels for the screen density and truncated to an int.
            var padding = (int) parent.Context.ConvertDpToPx(10);
            itemView.SetPadding(padding, 0, padding, 0);
            itemView.SetText(Resource.String.settings_connected_devices);
            return new PeldevioRecyclerViewViewHolder(itemView);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Intentionally left blank
        }
    }
}
