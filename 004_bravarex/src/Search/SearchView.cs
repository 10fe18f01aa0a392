/*
 * Binds the search page to its view model. Property handlers refill the results and recent-search
 * adapters, rebuild the filter buttons, and choose which of the results list, the recent-search
 * container and the state text is shown. The adapters are created once and survive view
 * recreation, while the views are looked up anew each time the layout is inflated. Clicks go back
 * as view model commands: a filter selects a tag, a recent search is reselected or removed, and
 * the clear button removes them all.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using bravarex.Browse;
using bravarex.Core.Search.ViewModels;
using bravarex.Core.ValueConverters;
using bravarex.Extensions;
using bravarex.ViewUtil;
using CyreTro.Os.App;
using ESearchVMState = bravarex.Core.Search.ViewModels.SearchViewModel.ESearchVMState;

namespace bravarex.Search
{
    // Search: the filters of the searchable sources, the chosen one marked, a tap choosing another; the matches of each
    // searchable source as a section; with no term, the recent searches, each of which can be picked again or removed; the
    // states with nothing to list show their text.
    internal class SearchView : BaseFragment<ISearchViewModel>, View.IOnClickListener
    {
        /// <summary>
        /// Created with the fragment and handed to the results adapter when that adapter is first
        /// built.
        /// </summary>
        private readonly ITagManager tagManager = new TagManager();
        private SectionedViewAdapter resultsAdapter;
        private RecentSearchesAdapter recentAdapter;
        /// <summary>
        /// Kept only as a View, since only its visibility is changed.
        /// </summary>
        private View resultsList;
        private View recentContainer;
        private TextView stateText;
        private ViewGroup filters;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.search_view, container, false);
            resultsAdapter ??= new SectionedViewAdapter(tagManager);
            recentAdapter ??= new RecentSearchesAdapter();

            var results = view.FindViewById<RecyclerView>(Resource.Id.search_results_list);
            results.SetLayoutManager(new LinearLayoutManager(inflater.Context));
            results.SetAdapter(resultsAdapter);
            var recent = view.FindViewById<RecyclerView>(Resource.Id.search_recent_list);
            recent.SetLayoutManager(new LinearLayoutManager(inflater.Context));
            recent.SetAdapter(recentAdapter);

            resultsList = results;
            recentContainer = view.FindViewById(Resource.Id.search_recent_container);
            stateText = view.FindViewById<TextView>(Resource.Id.search_state_text);
            filters = view.FindViewById<ViewGroup>(Resource.Id.search_filters);
            view.FindViewById(Resource.Id.search_recent_clear).SetOnClickListener(this);
            return view;
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(nameof(ISearchViewModel.State), UpdateState);
            propertyChangeHandlers.Add(nameof(ISearchViewModel.EndpointSearchResults), UpdateResults);
            propertyChangeHandlers.Add(nameof(ISearchViewModel.RecentSearches), UpdateRecentSearches);
            propertyChangeHandlers.Add(nameof(ISearchViewModel.MediaFilters), UpdateFilters);
            propertyChangeHandlers.Add(nameof(ISearchViewModel.SearchTag), UpdateFilters);
        }

        public void OnClick(View v)
        {
            // The clear button is the only view given this listener, so any click here removes all
            // recent searches.
            ViewModel?.RecentSearches.RemoveSearchesCommand.ExecuteIfAble();
        }

        // One button a filter, named after its tag; the search's tag is the one marked.
        private void UpdateFilters()
        {
            if (filters == null || ViewModel == null)
            {
                return;
            }

            // The buttons are rebuilt from scratch on every filter or tag change, because each
            // button's marked state is set only when it is made.
            filters.RemoveAllViews();
            foreach (var tag in ViewModel.MediaFilters)
            {
                var button = (TextView)LayoutInflater.FromContext(Context).Inflate(Resource.Layout.search_filter_item, filters, false);
                button.Text = TagNameValueConverter.Convert(tag, TextProvider);
                button.Activated = tag == ViewModel.SearchTag;
                // Each iteration's tag is captured separately, so a button selects the tag it
                // shows. The view model is read again at click time.
                button.Click += (sender, args) => ViewModel?.SelectSearchTagCommand.ExecuteIfAble(tag);
                filters.AddView(button);
            }
        }

        private void UpdateResults()
        {
            if (resultsAdapter != null)
            {
                // Without a view model the results are cleared.
                resultsAdapter.Collection = ViewModel?.EndpointSearchResults;
            }
        }

        private void UpdateRecentSearches()
        {
            if (recentAdapter != null && ViewModel != null)
            {
                // Both the list and its select command come from the current recent-searches
                // object, so a new object replaces both.
                recentAdapter.Collection = ViewModel.RecentSearches.Searches;
                recentAdapter.OnItemClickCommand = ViewModel.RecentSearches.SelectSearchCommand;
            }
        }

        private void UpdateState()
        {
            if (stateText == null || ViewModel == null)
            {
                return;
            }

            var state = ViewModel.State;
            // At most one of the list and the container is visible. States other than Results and
            // RecentSearches hide both, leaving at most the state text on screen.
            resultsList.Visibility = state == ESearchVMState.Results ? ViewStates.Visible : ViewStates.Gone;
            recentContainer.Visibility = state == ESearchVMState.RecentSearches ? ViewStates.Visible : ViewStates.Gone;

            var text = state switch
            {
                ESearchVMState.NoSearchableEndpoints => Resource.String.search_no_searchable_sources,
                ESearchVMState.NoResults => Resource.String.search_no_matches,
                ESearchVMState.NoRecentSearches => Resource.String.search_no_recent_searches,
                _ => 0,
            };
            // 0 stands for no text, because Android never assigns that id to a resource. In
            // NoResults the matches string is shown; in Results the text is 0, so the label is
            // hidden and emptied.
            stateText.Visibility = text == 0 ? ViewStates.Gone : ViewStates.Visible;
            stateText.Text = text == 0 ? string.Empty : Context.GetString(text);
        }

        // One row per recent search: a tap on the row searches for it again, its remove button removes it.
        private class RecentSearchesAdapter : PeldevioRecyclerViewAdapter<IRecentSearchViewModel>
        {
            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                var view = LayoutInflater.Inflate(Resource.Layout.search_recent_item, parent, false);
                // The row and its remove button share this listener; OnItemClick tells them apart
                // by the id of the clicked view.
                view.SetOnClickListener(this);
                view.FindViewById(Resource.Id.search_recent_remove).SetOnClickListener(this);
                return new PeldevioRecyclerViewViewHolder(view);
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var search = GetItemAt(position);
                holder.ItemView.FindViewById<TextView>(Resource.Id.search_recent_title).Text = search?.TitleText;
                holder.ItemView.FindViewById<TextView>(Resource.Id.search_recent_subtitle).Text = search?.SubtitleText;
            }

            protected override void OnItemClick(int position, View view, IRecentSearchViewModel item)
            {
                // A tap on remove runs only the item's remove command, not the row's select
                // command.
                if (view.Id == Resource.Id.search_recent_remove)
                {
                    item?.RemoveSearchCommand.ExecuteIfAble();
                    return;
                }

                // Any other click goes to the base, which runs OnItemClickCommand with the item.
                base.OnItemClick(position, view, item);
            }
        }
    }
}
