/*
 * Shows a sectioned view model's sections as a vertical list, one row per section through
 * SectionedViewAdapter. The fragment keeps a single adapter and TagManager for its lifetime and
 * attaches them to each RecyclerView it creates, and a change to the Sections property replaces
 * the adapter's collection.
 */
using System;
using System.Collections.Generic;

using AndroidX.RecyclerView.Widget;

using Android.Views;
using Android.OS;
using Android.Graphics;

using bravarex.Core.Browse.ViewModels;
using bravarex.Extensions;

using CyreTro.Os.App;

namespace bravarex.Browse
{
    class SectionedContentView : ViewUtil.BaseFragment<ISectionedViewModel>
    {
        /// <summary>
        /// One tag manager is passed down to every section row created by this fragment's adapter.
        /// </summary>
        private readonly ITagManager tagManager = new TagManager();

        private RecyclerView recyclerView;

        protected SectionedViewAdapter adapter;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            recyclerView = Context.CreateRecyclerViewSupportingStateRestoration();
			recyclerView.ConfigureNowPlayingBarPadding();

            // The adapter is created only on the first call, so a recreated view reuses it with
            // its current sections.
            if (adapter == null) { adapter = new SectionedViewAdapter(tagManager); }
            recyclerView.SetAdapter(adapter);
            recyclerView.SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false));

            return recyclerView;
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add("Sections", () => UpdateSections());
        }

        /// <summary>
        /// Does nothing until OnCreateView has created the adapter.
        /// </summary>
        private void UpdateSections()
        {
            if (adapter != null)
            {
                adapter.Collection = ViewModel.Sections;
            }
        }
    }
}
