/*
 * Shows a fixed-query search endpoint: a search bar locked into fixed query mode sits above a
 * container whose child fragment is chosen from the view model's state. Error and
 * EndpointUnavailable both map to a problem-solutions fragment, and SearchResults maps to a search
 * fragment; SetViewModelForState gives each fragment its matching child view model. Property
 * changes drive the state switch, the page title and the search bar hint. The search view model is
 * marked active from view creation until view destruction.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using bravarex.Browse;
using AndroidX.Fragment.App;
using bravarex.Extensions;
using bravarex.Core.Browse.ViewModels;
using Android.Views;
using bravarex.Core.Browse.ViewModels.Endpoints;

namespace bravarex.Browse
{
    class FixedSearchTermEndpointView : ViewUtil.StateSwitchingFragment<EFixedSearchTermViewModelState, IFixedSearchTermEndpointViewModel>
    {
        private Common.PeldevioSearchBar searchBar;

        public override View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.FixedSearchTermEndpointView, container, false);

            // ContainerId names the layout container that holds the state fragments, and it is
            // assigned here during view creation.
            ContainerId = Resource.Id.fixed_search_term_state_container;

            // The search bar is a child fragment declared in the inflated layout, so it is looked
            // up through ChildFragmentManager rather than FindViewById.
            searchBar = (Common.PeldevioSearchBar)ChildFragmentManager.FindFragmentById(Resource.Id.peldevioSearchBar);
            searchBar.SetFixedQueryMode();

            return view;
        }

        protected override Fragment CreateFragmentFor(EFixedSearchTermViewModelState state)
        {
            switch (state)
            {
                case EFixedSearchTermViewModelState.Error:
                case EFixedSearchTermViewModelState.EndpointUnavailable:
                    return new EndpointProblemSolutionsView();
                case EFixedSearchTermViewModelState.SearchResults:
                    return new Search.SearchView();
                default:
                    // Any state without a case here throws, so a new enum value needs a case both
                    // here and in SetViewModelForState.
                    throw new SwitchExpressionException(state);
            }
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(nameof(ViewModel.State), UpdateState);
            propertyChangeHandlers.Add(nameof(ViewModel.PageTitle), UpdatePageTitle);
            propertyChangeHandlers.Add(nameof(ViewModel.SearchTerm), UpdateSearchTerm);
        }

        private void UpdateState()
        {
            MoveToState(ViewModel.State);
        }

        protected override void SetViewModelForState(EFixedSearchTermViewModelState state, Fragment fragment, IFixedSearchTermEndpointViewModel viewModel)
        {
            switch (state)
            {
                case EFixedSearchTermViewModelState.Error:
                case EFixedSearchTermViewModelState.EndpointUnavailable:
                {
                    (fragment as EndpointProblemSolutionsView).ViewModel = viewModel.ProblemsSolutionsViewModel;
                    break;
                }
                case EFixedSearchTermViewModelState.SearchResults:
                    (fragment as Search.SearchView).ViewModel = viewModel.SearchViewModel;
                    break;
                default:
                    base.SetViewModelForState(state, fragment, viewModel);
                    break;
            }
        }

        public override void OnViewCreated(View view, Android.OS.Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // This activation pairs with the deactivation in OnDestroyView. The null-conditional
            // chain skips the call when the view model, search view model or command is not set.
            ViewModel?.SearchViewModel?.CommandSetSearchActive?.ExecuteIfAble(true);

        }

        public override void OnDestroyView()
        {
            ViewModel?.SearchViewModel?.CommandSetSearchActive?.ExecuteIfAble(false);
            base.OnDestroyView();
        }

        private void UpdatePageTitle()
        {
            SetPageTitle(ViewModel.PageTitle);
        }

        private void UpdateSearchTerm()
        {
            // The fixed search term is shown as the bar's hint. searchBar is null until
            // OnCreateView has run, and the call is skipped in that case.
            searchBar?.SetHint(ViewModel.SearchTerm);
        }

    }
}
