/*
 * Declares a view model that holds a fixed search type and term and reports one of three states.
 * It exposes separate child view models for showing problems and for the search itself.
 */
using bravarex.Core.Browse.ViewModels.ProblemSolutions;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Search.ViewModels;
using CyreTro.Os.App;

namespace bravarex.Core.Browse.ViewModels.Endpoints
{
    public enum EFixedSearchTermViewModelState
    {
        EndpointUnavailable,
        Error,
        SearchResults,
    }

    public interface IFixedSearchTermEndpointViewModel : IBravarexViewModel, IProblemSolutionsSupportingViewModel
    {
        ITag SearchType { get; }

        string SearchTerm { get; }

        EFixedSearchTermViewModelState State { get; }

        IProblemSolutionsViewModel ProblemsSolutionsViewModel { get; }

        ISearchViewModel SearchViewModel { get; }
    }
}
