/*
 * Displays release-note strings in a vertical list: each row is inflated from the release-note
 * item layout and its label is set to the string at that position. Rows get no click listener, so
 * notes are display-only.
 */
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using bravarex.ViewUtil;

namespace bravarex.Settings.AppUpdate
{
    internal class AppUpdateReleaseNoteAdapter : PeldevioRecyclerViewAdapter<string>
    {
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, [GeneratedEnum] int viewType)
        {
            View view = LayoutInflater.Inflate(Resource.Layout.app_update_release_note_item, parent, attachToRoot: false);
            return new PeldevioRecyclerViewViewHolder(view);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, [GeneratedEnum] int position)
        {
            // GetItemAt reads from the Collection that AppUpdateView assigns whenever the view
            // model's Notes change.
            string note = GetItemAt(position);
            var rootView = holder.ItemView;

            var itemLabel = rootView.FindViewById<TextView>(Resource.Id.label_app_update_release_note);
            if (itemLabel is not null)
            {
                itemLabel.Text = note;
            }
        }
    }
}
