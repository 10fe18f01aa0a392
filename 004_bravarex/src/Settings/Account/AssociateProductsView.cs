/*
 * Shows the view model's cloud associations as a scrolling list below a header. The RecyclerView
 * is built in code rather than inflated from a layout. A ConcatAdapter places the header adapter's
 * rows before the product list adapter's rows. Each CloudAssociations change replaces the list
 * adapter's collection.
 */
using AndroidX.RecyclerView.Widget;
using bravarex.Core.Settings.Account.ViewModels;
using bravarex.Extensions;
using bravarex.ViewUtil;
using System;
using System.Collections.Generic;

namespace bravarex.Settings.Account
{
    class AssociateProductsView : BaseFragment<IAssociateProductsViewModel>
    {
        private RecyclerView productList;
        private ProductListAdapter listAdapter;
        private RecyclerView.Adapter headerAdapter;

        public override Android.Views.View? OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup? container, Android.OS.Bundle? savedInstanceState)
        {
            productList = new RecyclerView(Context);
            productList.ConfigureNowPlayingBarPadding();
            
            // The ??= operator keeps the existing adapters when the view is recreated, so a
            // collection assigned earlier stays on the list adapter instead of being dropped with
            // a fresh one.
            listAdapter ??= new ProductListAdapter();
            headerAdapter ??= new ProductListHeaderAdapter();
            productList.SetAdapter(new ConcatAdapter(headerAdapter, listAdapter));
            productList.SetLayoutManager(new LinearLayoutManager(Context));
            return productList;
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(nameof(ViewModel.CloudAssociations), UpdateAdapter);
        }

        private void UpdateAdapter()
        {
            // Skipped while no adapter exists yet, that is, before OnCreateView has run.
            if (listAdapter != null)
            {
                listAdapter.Collection = ViewModel.CloudAssociations;
            }
        }

        /// <inheritdoc/>
        protected override string PageTitle => ViewModel?.PageTitle;
    }
}
