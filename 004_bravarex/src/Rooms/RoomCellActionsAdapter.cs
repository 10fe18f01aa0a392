/*
 * Row adapters that show one line of text per item in the settings menu cell layout. A shared
 * abstract base inflates and binds each row, and each subclass only picks its item's text. The
 * sources adapter adds a long-press listener on top of the base row, so its rows handle both click
 * and long press.
 */
using Android.Views;
using AndroidX.RecyclerView.Widget;
using bravarex.Core.Device.ViewModels.Sources;
using bravarex.Core.House.ViewModels;
using bravarex.Extensions;
using bravarex.ViewUtil;

namespace bravarex.Rooms
{
    // One row per item, showing its text; a click runs OnItemClickCommand with the item.
    internal abstract class TextRowAdapter<TItem> : PeldevioRecyclerViewAdapter<TItem>
    {
        /// <summary>
        /// The binder calls this only with a non-null item and shows no text for a null one.
        /// </summary>
        protected abstract string TextOf(TItem item);

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.Inflate(Resource.Layout.cell_settings_menuitem, parent, false);
            view.SetOnClickListener(this);
            return new PeldevioRecyclerViewViewHolder(view);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = GetItemAt(position);
            holder.ItemView.FindViewById<TextView>(Resource.Id.TextViewTitle).Text = item == null ? null : TextOf(item);
        }
    }

    // One row per room action.
    internal class RoomCellActionsAdapter : TextRowAdapter<IRoomAction>
    {
        protected override string TextOf(IRoomAction item) => item.Text;
    }

    // One row per source of the selected room; a long press pins the source.
    internal class SourcesListAdapter : TextRowAdapter<ISourceViewModel>, View.IOnLongClickListener
    {
        protected override string TextOf(ISourceViewModel item) => item.Name;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var holder = base.OnCreateViewHolder(parent, viewType);
            holder.ItemView.SetOnLongClickListener(this);
            return holder;
        }

        /// <summary>
        /// Finds the row's holder through the parent list and runs the source's pin command. It
        /// returns true only when that command ran, so a long press that pins nothing is left
        /// unconsumed.
        /// </summary>
        public bool OnLongClick(View v)
        {
            var holder = ParentRecyclerView?.FindContainingViewHolder(v);
            return holder != null && GetItemAt(holder.BindingAdapterPosition)?.CommandPin.ExecuteIfAble() == true;
        }
    }
}
