/*
 * Connects the filter hooks of FitlerableBaseEndpointFragment to an IEndpointViewModel.
 * Availability and active state come from CanPerformContentFiltering and FilterModeActive, typed
 * terms go to FilterTerm, and the filter button runs CommandEngageFilterMode.
 */
using bravarex.Core.Browse.ViewModels;
using bravarex.Extensions;
using System.Collections.Generic;
using System.ComponentModel;

namespace bravarex.Browse
{
    abstract class EndpointViewModelFilterableBaseEndpointFragment<TViewModel> : FitlerableBaseEndpointFragment<TViewModel>
        where TViewModel : IEndpointViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// The base class registers UpdateFilterMode for each of these names, so the toolbar reacts
        /// when either property changes.
        /// </summary>
        private static readonly string[] kPropertyNames = new[] { "CanPerformContentFiltering", "FilterModeActive" };

        protected override IEnumerable<string> FilterModeViewModelProperties => kPropertyNames;
        /// <summary>
        /// Without a view model, filtering counts as unavailable, and the next line treats it as
        /// inactive.
        /// </summary>
        protected override bool CanPerformFiltering => ViewModel?.CanPerformContentFiltering ?? false;
        protected override bool IsFilterModeActive => ViewModel?.FilterModeActive ?? false;

        protected override bool OnFilterValueChanged(string newFilterTerm)
        {
            if (ViewModel != null)
            {
                ViewModel.FilterTerm = newFilterTerm;
            }

            // Returns true even without a view model, telling the SearchView the text was handled.
            return true;
        }

        protected override void OnFilterButtonPressed()
        {
            var viewModel = ViewModel;
            if (viewModel == null) return;

            var command = viewModel.CommandEngageFilterMode;
            if (command == null) return;

            command.ExecuteIfAble();
        }

        protected override string PageTitle => ViewModel.PageTitle;
    }
}
