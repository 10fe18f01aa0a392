using Android.Views;
using AndroidX.RecyclerView.Widget;
using bravarex.Core.House.ViewModels;
using bravarex.ViewUtil;

namespace bravarex.Rooms
{
    // One row per room action, showing its text; a click runs OnItemClickCommand with the action.
    internal class RoomCellActionsAdapter : PeldevioRecyclerViewAdapter<IRoomAction>
    {
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.Inflate(Resource.Layout.cell_settings_menuitem, parent, false);
            view.SetOnClickListener(this);
            return new PeldevioRecyclerViewViewHolder(view);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            holder.ItemView.FindViewById<TextView>(Resource.Id.TextViewTitle).Text = GetItemAt(position)?.Text;
        }
    }
}
