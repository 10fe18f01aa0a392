/*
 * Shows search results for one fixed term against a single media endpoint, and switches to a
 * problem-and-solutions display when that endpoint is missing. A parameters class carries the
 * endpoint id, the term and the search type. The view model reads them in OnInitialized to prepare
 * a child SearchViewModel and to subscribe to the endpoint availability manager. Availability
 * callbacks move a state component, whose change callback raises State and forwards a matching
 * problem type to the child ProblemSolutionsViewModel. Dispose relies on the fields that
 * OnInitialized fills.
 */
using System;


using bravarex.Core.Browse.ViewModels.ProblemSolutions;
using bravarex.Core.Common;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Search.ViewModels;

using MvvmCross;
using MvvmCross.Commands;

using CyreTro.Os.App;

namespace bravarex.Core.Browse.ViewModels.Endpoints
{
    /// <summary>
    /// Immutable parameter set: the first two values go to the base parameters, and the other three
    /// are kept as read-only properties that the view model reads.
    /// </summary>
    internal class FixedSeachTermEndpointViewModelParams : BravarexViewModelParams, IFixedSearchTermEndpointViewModelParams 
    {
        public FixedSeachTermEndpointViewModelParams(string sourceHandler, string routeSegment, string endpointId, string searchTerm, ITag searchType)
            : base(sourceHandler, routeSegment)
        {
            EndpointId = endpointId;
            SearchTerm = searchTerm;
            SearchType = searchType;
        }

        public string EndpointId {get;}
        public string SearchTerm {get;}
        public ITag SearchType {get;}
    }

    public class FixedSearchTermEndpointViewModel : BravarexViewModelBase<IFixedSearchTermEndpointViewModelParams>, IFixedSearchTermEndpointViewModel
    {
        /// <summary>
        /// Starts in Error, with OnViewModelStateChanged as its change callback.
        /// </summary>
        private readonly ViewModelStateComponent<EFixedSearchTermViewModelState> viewModelState;
        /// <summary>
        /// Subscription returned by the availability manager. Dispose releases it before the child
        /// view models.
        /// </summary>
        private IDisposable endpointWatcher;
        private SearchViewModel searchViewModel;
        private ProblemSolutionsViewModel problemsSolutionsViewModel;

        public FixedSearchTermEndpointViewModel()
            :base(null, null, null, null, null)
        {
            this.viewModelState = new ViewModelStateComponent<EFixedSearchTermViewModelState>(EFixedSearchTermViewModelState.Error, OnViewModelStateChanged);
            this.CommandRetry = new MvxCommand(OnCommandRetryExecuted);
        }

        public EFixedSearchTermViewModelState State => viewModelState.CurrentState;
        public string MediaEndpointId => Parameters.EndpointId;
        public ITag SearchType => Parameters.SearchType;
        public string SearchTerm => Parameters.SearchTerm;
        public ISearchViewModel SearchViewModel => this.searchViewModel;
        public IProblemSolutionsViewModel ProblemsSolutionsViewModel => this.problemsSolutionsViewModel;
        public IMvxCommand CommandRetry { get; }

        public override void OnInitialized()
        {
            // The child search is held to this one endpoint and term: its search bar text handler
            // does nothing, its cancel button is hidden, and it is prepared with parameters built
            // from this view model's own.
            searchViewModel = new SearchViewModel(1000u);
            searchViewModel.UpdateSearchBarTextHandler = _ => { };
            var paramsForSingleSourceSearch = new FixedTermSingleSourceSearchViewModelParams(SourceHandler, RouteSegment, MediaEndpointId, SearchTerm, SearchType);
            searchViewModel.ShowCancelButton = false;
            searchViewModel.Prepare(paramsForSingleSourceSearch);

            // Created before the availability subscription, so a state change caused by an
            // availability callback finds it non-null instead of hitting the early return in
            // OnViewModelStateChanged.
            problemsSolutionsViewModel = new ProblemSolutionsViewModel(this, store, log, textProvider);

            var endpointAvailabilityManager = Mvx.IoCProvider.Resolve<IEndpointAvailabilityManager>();
            endpointWatcher = endpointAvailabilityManager.SubscribeForChangesOn(MediaEndpointId, UpdateMediaEndpoint);
        }

        private void OnCommandRetryExecuted()
        {
        }

        /// <summary>
        /// State is raised on every change, even before the problem view model exists. The switch
        /// then maps SearchResults to None, and maps Error and EndpointUnavailable to their problem
        /// types. For example, an absent endpoint moves the state to EndpointUnavailable and
        /// reports EProblemType.EndpointUnavailable.
        /// </summary>
        private void OnViewModelStateChanged(EFixedSearchTermViewModelState state, string stateMessage)
        {
            RaisePropertyChanged(nameof(State));

            if(problemsSolutionsViewModel == null)
            {
                return;
            }
            switch(state)
            {
                case EFixedSearchTermViewModelState.EndpointUnavailable: problemsSolutionsViewModel.OnProblemEncountered(EProblemType.EndpointUnavailable); break;
                case EFixedSearchTermViewModelState.Error: problemsSolutionsViewModel.OnProblemEncountered(EProblemType.EndpointError); break;
                case EFixedSearchTermViewModelState.SearchResults: problemsSolutionsViewModel.OnProblemEncountered(EProblemType.None); break;
            }

        }

        /// <summary>
        /// A present endpoint sets the page title from its name before the state moves, so the
        /// title is in place when SearchResults is reported. Absence leaves the title unchanged.
        /// </summary>
        private void UpdateMediaEndpoint(bool isPresent, IProxyMediaEndpoint endpointInstance)
        {
            if (isPresent)
            {
                this.PageTitle = endpointInstance.Name;
                viewModelState.MoveToState(EFixedSearchTermViewModelState.SearchResults);
            }
            else
            {
                viewModelState.MoveToState(EFixedSearchTermViewModelState.EndpointUnavailable);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The watcher goes first, so that no availability callback reaches the children
                // after they are disposed.
                this.endpointWatcher.Dispose();
                this.searchViewModel.Dispose();
                this.problemsSolutionsViewModel.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
