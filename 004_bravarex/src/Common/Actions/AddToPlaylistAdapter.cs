using System;
using System.Text;

using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

using bravarex.ViewUtil;
using bravarex.Core.ValueConverters.MediaMetadata;

using CyreTro.Os.App;

namespace bravarex.Common.Actions
{
    /// <summary>
    /// Lists the playlists of one service as plain text rows, and each row's click goes to the
    /// adapter's own listener.
    /// </summary>
    internal class AddToPlaylistAdapter : PeldevioRecyclerViewAdapter<IMediaDatum>
    {
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.Inflate(Resource.Layout.ListItem_Playlist, parent, false);

            // Hide the image placeholder, the text fills the full width of the item, instead of being to the right
            // of an icon
            view.FindViewById(Resource.Id.list_item_image_base).Visibility = ViewStates.Gone;

            // Attach the click listener
            view.SetOnClickListener(this);

            return new PeldevioRecyclerViewViewHolder(view);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            IMediaDatum? playlistMetadata = GetItemAt(position);
            if (playlistMetadata == null)
            {
                // Leaves the recycled row untouched when there is no item at this position.
                return;
            }

            // Hide the image icon, it's not used for playlists
            holder.ItemView.FindViewById(Resource.Id.list_item_image).Visibility = ViewStates.Gone;

            var convert = MediaMetadataTitleValueConverter.Convert(playlistMetadata, null);
            // A null title shows as an empty row, so a recycled row never keeps an older
            // playlist's text.
            holder.ItemView.FindViewById<TextView>(Resource.Id.list_item_title).Text = convert ?? "";
        }

    }
}
