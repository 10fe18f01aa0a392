/*
 * Switches this fragment's content area between a sectioned browse list and a search view, driven
 * by a search bar child fragment. OnCreateView inflates the layout, names the container that the
 * state-switching base fills, and registers this fragment as the search bar's listener. When the
 * bar reports that search turned on or off, the search view model is told and the fragment moves
 * to the Search or Contents state. CreateFragmentFor builds the fragment for that state, and
 * SetViewModelForState gives the search fragment the search view model taken from the endpoint
 * root view model rather than the sectioned view model.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AndroidX.Fragment.App;
using Android.Views;
using Android.OS;

using bravarex.Extensions;
using bravarex.Core.Search.ViewModels;
using bravarex.Core.Browse.ViewModels;
using bravarex.Common;
using System.Collections;
using MvvmCross.ViewModels;

namespace bravarex.Browse
{
    class SearchableSectionedContentView : ViewUtil.StateSwitchingFragment<ESerachableSectionedContentViewState, ISectionedViewModel>, IPeldevioSearchBarListener
    {
        PeldevioSearchBar searchBar;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
            var view = inflater.Inflate(Resource.Layout.view_search_navigation, container, false);

            // The base class places each state's fragment inside this container, so it must be set
            // before any state change.
            ContainerId = Resource.Id.NavigationContentContainer;
            // The layout must hold this fragment; if it does not, the cast yields null and the
            // next line throws.
            searchBar = (PeldevioSearchBar)ChildFragmentManager.FindFragmentById(Resource.Id.NavigationSearchBar);
            searchBar.SetSearchBarListener(this);

			return view;
		}

        protected override Fragment CreateFragmentFor(ESerachableSectionedContentViewState state)
        {
            if (state == ESerachableSectionedContentViewState.Search)
            {
                return new Search.SearchView();
            }

            // Every state other than Search, Contents included, gets the sectioned list.
            return new SectionedContentView();
        }

        protected override void SetViewModelForState(ESerachableSectionedContentViewState state, Fragment fragment, ISectionedViewModel viewModel)
        {
            if (state == ESerachableSectionedContentViewState.Search)
            {
                // A fragment of any other type is left without a view model.
                if (fragment is Search.SearchView searchView)
                {
                    searchView.ViewModel = SearchViewModel;
                }
            }
            else
            {
                base.SetViewModelForState(state, fragment, viewModel);
            }
        }

        #region View lifecycle
        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers) {}
        #endregion

        #region Helper properties
        /// <summary>
        /// Null when the view model is not an IEndpointRootViewModel, in which case the search
        /// fragment and the search bar both receive null.
        /// </summary>
        private ISearchViewModel SearchViewModel => (ViewModel as IEndpointRootViewModel)?.SearchViewModel;
        #endregion

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            // Skipped while either is still null, for example if the view model arrives before
            // OnCreateView has found the bar.
            if (ViewModel != null && this.searchBar != null)
            {
                // string.Format fills the resource string's placeholder with the page title.
                var hintText = string.Format(Context.GetString(Resource.String.search_x), ViewModel.PageTitle);
                searchBar.SetHint(hintText);
                searchBar.SearchViewModel = SearchViewModel;
            }
        }

        public void OnSearchStateChanged(bool searchIsActive)
        {
            // The view model is told first; the state still changes even when there is no search
            // view model or command.
            SearchViewModel?.CommandSetSearchActive?.ExecuteIfAble(searchIsActive);
            MoveToState(searchIsActive ? ESerachableSectionedContentViewState.Search : ESerachableSectionedContentViewState.Contents);
        }
    }
}
