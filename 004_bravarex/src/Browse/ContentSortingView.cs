/*
 * Provides dialog content that lists the sorting options of a content sorting view model.
 * ContentSortingMenuAdapter inflates one button row per option and fills in its icon and title.
 * ContentSortingView owns the RecyclerView and, whenever SortingOptions changes, pushes the
 * options and the set-sorting command into the adapter. As dialog content it also supplies a title
 * taken from PageTitle and a close action that runs the view model's navigate-back command.
 */
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using Android.OS;
using AndroidX.RecyclerView.Widget;
using MvvmCross.Commands;
using CyreTro.Os.App;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Common.ViewModels.ContentSorting;
using bravarex.Core.Support.Extensions;
using bravarex.Extensions;
using bravarex.ViewUtil;
using System;
using System.Collections;
using System.Collections.Generic;

namespace bravarex.Browse
{
    // Displays the content sorting options as a simple list of buttons.
    internal class ContentSortingMenuAdapter : PeldevioRecyclerViewAdapter<IContentSortingOptionViewModel>
    {
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.Inflate(Resource.Layout.musiclist_contentsortingbar_item_simple_button, parent, false);
            // The adapter registers itself as the click listener for every row it creates.
            view.SetOnClickListener(this);
            return new PeldevioRecyclerViewViewHolder(view);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var datum = GetItemAt(position);
            var rootView = holder.ItemView;

            // A row with no item or no view is returned untouched, keeping whatever it showed
            // before.
            if (datum == null || rootView == null) return;

            var icon = rootView.FindViewById<ImageView>(Resource.Id.ContentSortingIcon);
            icon.SetImageResourceNamed(datum.Image);

            var title = rootView.FindViewById<TextView>(Resource.Id.ContentSortingLabel);
            title.Text = datum.Title;
        }
    }

    // Dialog content that displays a list of content sorting options.
    class ContentSortingView : BaseFragment<IContentSortingViewModel>, IDialogDisplayedContent
    {
        private RecyclerView recyclerView;
        private ContentSortingMenuAdapter adapter;

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
        {
            recyclerView = Context.CreateRecyclerViewSupportingStateRestoration();

            // The adapter survives view recreation, so rows stay bound without waiting for a fresh
            // SortingOptions change.
            if (adapter == null)
            {
                adapter = new ContentSortingMenuAdapter();
            }

            recyclerView.SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Vertical, false));
            recyclerView.SetAdapter(adapter);

            return recyclerView;
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add("SortingOptions", UpdateAdapter);
        }

        private void UpdateAdapter()
        {
            if (adapter != null)
            {
                adapter.Collection = ViewModel.SortingOptions;
                adapter.OnItemClickCommand = ViewModel.CommandSetNewSortingOption;
            }
        }

        /// <summary>
        /// Null until a view model is attached.
        /// </summary>
        public string DialogTitle => ViewModel?.PageTitle;

        /// <summary>
        /// Each read of OnClose builds a new delegate. When invoked, it does nothing if either the
        /// view model or its navigate-back command is null.
        /// </summary>
        public Action OnClose => () =>
        {
            IContentSortingViewModel vm = ViewModel;

            if (vm == null) return;

            IMvxCommand command = vm.CommandNavigateBack;

            if (command == null) return;

            command.ExecuteIfAble();
        };
    }
}
