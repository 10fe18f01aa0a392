using System;
using System.Collections.Generic;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using bravarex.Core.Search.ViewModels;
using bravarex.ViewUtil;

namespace bravarex.Search
{
    // Search results: one row per endpoint that has matches, titled by the endpoint's page title.
    internal class SearchView : BaseFragment<ISearchViewModel>
    {
        private SearchResultsAdapter adapter;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var recycler = new RecyclerView(inflater.Context);
            recycler.SetLayoutManager(new LinearLayoutManager(inflater.Context));
            adapter ??= new SearchResultsAdapter();
            recycler.SetAdapter(adapter);
            return recycler;
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(nameof(ISearchViewModel.EndpointSearchResults), UpdateResults);
        }

        private void UpdateResults()
        {
            if (adapter != null)
            {
                adapter.Collection = ViewModel?.EndpointSearchResults;
            }
        }

        private class SearchResultsAdapter : PeldevioRecyclerViewAdapter<SearchSectionMatchesViewModel>
        {
            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                return new PeldevioRecyclerViewViewHolder(new TextView(parent.Context));
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                ((TextView)holder.ItemView).Text = GetItemAt(position)?.PageTitle;
            }
        }
    }
}
