/*
 * Lists news articles, or shows an empty-state label when there are none. When the view model's
 * NewsArticles change, the label's visibility, the adapter's items and its click command are
 * refreshed together, so tapping a row runs CommandSelect.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using bravarex.Core.Settings.Newsfeed.ViewModels;
using bravarex.Extensions;
using bravarex.Settings.Newsfeed;
using bravarex.ViewUtil;
using System;
using System.Collections.Generic;

namespace bravarex.Settings.Newsfeed
{
    internal class NewsListView : BaseFragment<INewsfeedViewModel>
    {
        private TextView noNewsLabel;
        private RecyclerView articleList;
        private NewsListArticleAdapter adapter;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_settings_news_list, container, attachToRoot: false);

            noNewsLabel = view.FindViewById<TextView>(Resource.Id.label_news_list_no_news);
            articleList = view.FindViewById<RecyclerView>(Resource.Id.news_list_recycler);

            // Kept across view re-creation, so the articles already assigned are reused by the new
            // list.
            adapter ??= new();
            articleList.SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Vertical, reverseLayout: false));
            articleList.SetAdapter(adapter);

            articleList.ConfigureNowPlayingBarPadding();

            return view;
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers) => propertyChangeHandlers.Add(nameof(ViewModel.NewsArticles), UpdateArticleList);

        private void UpdateArticleList()
        {
            if (noNewsLabel is not null)
            {
                // With three articles the label is Gone; with zero it is Visible.
                noNewsLabel.Visibility = ViewModel.NewsArticles.Count > 0 ? Android.Views.ViewStates.Gone : Android.Views.ViewStates.Visible;
            }

            if (adapter is not null)
            {
                adapter.Collection = ViewModel.NewsArticles;
                // Assigned together with the collection, so every refresh also rebinds clicks to
                // the current view model's command.
                adapter.OnItemClickCommand = ViewModel.CommandSelect;
            }
        }

        protected override string PageTitle => ViewModel?.PageTitle;
    }
}
