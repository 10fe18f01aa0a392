/*
 * Maps each endpoint state of a view model to the child fragment that StateSwitchingFragment shows
 * for it. Loading, empty and error each get a fixed view, while the contents state asks the
 * subclass for its own fragment. Subclasses supply the name of the view model property that holds
 * the state and a method that reacts when it changes. The base class also keeps the page title in
 * step with the view model's PageTitle property.
 */
using AndroidX.Fragment.App;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Common.ViewModels;
using bravarex.ViewUtil;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace bravarex.Browse
{
    abstract class BaseEndpointFragment<TViewModel> : StateSwitchingFragment<EEndpointViewModelState, TViewModel>
        where TViewModel : INotifyPropertyChanged
    {
        protected abstract string StateViewModelPropertyName { get; }

        protected abstract BaseFragment<TViewModel> CreateContentViewFragment();
        protected abstract void UpdateViewState();

        /// <summary>
        /// Sealed so subclasses cannot replace the fixed views for the non-content states. Any
        /// state outside the four listed throws NotImplementedException.
        /// </summary>
        protected sealed override Fragment CreateFragmentFor(EEndpointViewModelState state)
        {
            Fragment fragment;

            switch (state)
            {
                case EEndpointViewModelState.Loading:
                    fragment = new EndpointLoadingView();
                    break;
                case EEndpointViewModelState.Empty:
                    fragment = new EndpointEmptyView();
                    break;
                case EEndpointViewModelState.Error:
                    fragment = new EndpointProblemSolutionsView();
                    break;
                case EEndpointViewModelState.Contents:
                    fragment = CreateContentViewFragment();
                    break;
                default:
                    throw new NotImplementedException();
            }

            return fragment;
        }

        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            // IDictionary.Add throws on a key that is already present. A subclass whose
            // StateViewModelPropertyName is "PageTitle" would therefore fail on the next line.
            propertyChangeHandlers.Add(StateViewModelPropertyName, UpdateViewState);
            propertyChangeHandlers.Add("PageTitle", UpdatePageTitle);
        }

        private void UpdatePageTitle()
        {
            // A view model that is not an IBravarexViewModel gives an empty title.
            if (ViewModel is IBravarexViewModel viewModel)
            {
                SetPageTitle(viewModel.PageTitle);
                return;
            }

            SetPageTitle(string.Empty);
        }
    }
}
