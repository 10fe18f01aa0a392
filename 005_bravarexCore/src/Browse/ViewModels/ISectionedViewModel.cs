/*
 * Page built from a collection of sections rather than a single list.
 */
using bravarex.Core.Browse.ViewModels.ProblemSolutions;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Support;
using MvvmCross.Commands;

namespace bravarex.Core.Browse.ViewModels
{
    /// <summary>
    /// Carries source and endpoint ids, error text, the page state and the sections, plus problem
    /// solutions.
    /// </summary>
    public interface ISectionedViewModel : IProblemSolutionsSupportingViewModel, IBravarexViewModel
    {
        string SourceId { get; }
        string MediaEndpointId { get; }
        string ErrorMessageText { get; }


        EEndpointViewModelState ViewModelState { get; }
        /// <summary>
        /// ObservableItemCollection of sections, so views can follow changes to the section list.
        /// </summary>
        ObservableItemCollection<ISectionViewModel> Sections { get; }

        IProblemSolutionsViewModel ProblemSolutionsViewModel { get; }

        /// <summary>
        /// Filtering works here as on endpoint views: a support flag, a settable term and mode, and
        /// a command to engage filter mode.
        /// </summary>
        IMvxCommand CommandEngageFilterMode { get; }
        IMvxCommand CommandShowFeatureDisabledMessage { get; }

        bool SupportsContentFiltering { get; }
        string FilterTerm { get; set; }
        bool FilterModeActive { get; set; }
        /// <summary>
        /// Search bar mode and text let the view label the bar for search or filter.
        /// </summary>
        ESearchBarMode SearchBarMode { get; }
        string SearchBarText { get; }
    }
}
