/*
 * A one-row adapter for the "New Playlist" row; a tap runs OnItemClickCommand if one is set and it
 * can execute.
 */
using System.Windows.Input;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using bravarex.Extensions;
using bravarex.ViewUtil;

namespace bravarex.Common.Actions
{
    // The one "new playlist" row above the playlists; a click runs OnItemClickCommand.
    internal class AddToPlaylistAddToAdapter : RecyclerView.Adapter, View.IOnClickListener
    {
        private readonly LayoutInflater inflater;

        public AddToPlaylistAddToAdapter(LayoutInflater inflater)
        {
            this.inflater = inflater;
        }

        public ICommand OnItemClickCommand { get; set; }

        /// <summary>
        /// Always exactly one row, whatever the playlists are.
        /// </summary>
        public override int ItemCount => 1;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = inflater.Inflate(Resource.Layout.ListItem_Playlist, parent, false);
            // The title is set once when the row is created, which is why OnBindViewHolder has
            // nothing to do.
            view.FindViewById<TextView>(Resource.Id.list_item_title).Text = "New Playlist";
            view.SetOnClickListener(this);
            return new PeldevioRecyclerViewViewHolder(view);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
        }

        public void OnClick(View v)
        {
            OnItemClickCommand?.ExecuteIfAble();
        }
    }
}
