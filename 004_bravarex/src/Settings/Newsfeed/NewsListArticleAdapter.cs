/*
 * Binds news articles to list rows: each row shows the article message and a new-item marker while
 * the article is unacknowledged, and rows send their clicks to the adapter.
 */
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using bravarex.Core.Settings.Newsfeed.ViewModels;
using bravarex.ViewUtil;

namespace bravarex.Settings.Newsfeed
{
    internal class NewsListArticleAdapter : PeldevioRecyclerViewAdapter<INewsArticleViewModel>
    {
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, [GeneratedEnum] int viewType)
        {
            View view = LayoutInflater.Inflate(Resource.Layout.fragment_news_list_item, parent, attachToRoot: false);
            // The adapter is the click listener for every row; NewsListView gives it CommandSelect
            // as OnItemClickCommand.
            view.SetOnClickListener(this);
            return new PeldevioRecyclerViewViewHolder(view);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, [GeneratedEnum] int position)
        {
            var model = GetItemAt(position);
            var rootView = holder.ItemView;
            // A row with no model keeps whatever a recycled view last displayed, since binding
            // stops here.
            if (model is null || rootView is null)
            {
                return;
            }

            var messageLabel = rootView.FindViewById<TextView>(Resource.Id.label_news_item_message);
            if (messageLabel is not null)
            {
                messageLabel.Text = model.Message;
            }

            var newIndicatorView = rootView.FindViewById(Resource.Id.news_item_read_new_indicator);
            if (newIndicatorView is not null)
            {
                // Gone rather than Invisible, so rows for acknowledged articles reclaim the
                // marker's space.
                newIndicatorView.Visibility = model.Acknowledged ? ViewStates.Gone : ViewStates.Visible;
            }
        }
    }
}
