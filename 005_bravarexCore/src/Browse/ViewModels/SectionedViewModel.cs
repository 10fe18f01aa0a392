/*
 * Base class for an endpoint page made of sections. After initialisation it subscribes to
 * availability changes for its endpoint. On each change it reads the cached endpoint state, sets
 * the page title and decides what to show. A newly available endpoint with a cache entry resets
 * the cancellation source, moves to Loading and calls the subclass's GetSections with
 * UpdateSections as the callback. UpdateSections replaces the sections and picks Contents, Empty
 * or Error. Error states are reported to the problem-solutions view model, and the filter term is
 * pushed into every section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using bravarex.Core.Browse.Store;
using bravarex.Core.Browse.ViewModels.ProblemSolutions;
using bravarex.Core.Common;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Support;
using Microsoft.Maui.ApplicationModel;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using meldaTo;
using CyreTro.Os.App;

namespace bravarex.Core.Browse.ViewModels
{
    public abstract class SectionedViewModel<TVMParam> : BravarexViewModelBase<TVMParam>, ISectionedViewModel, IProblemSolutionsSupportingViewModel
        where TVMParam : class, ISectionedViewModelParams
    {
        private readonly IEndpointAvailabilityManager endpointAvailabilityManager;
        private readonly ResetableCancellationTokenSource cancellationTokenSource;
        private readonly IViewModelStateComponent<EEndpointViewModelState> viewModelState;

		/// <summary>
		/// The current endpoint and its cached type and subtype. UpdateMediaEndpoint sets them, and
		/// resets them to null and Unknown when the endpoint goes away.
		/// </summary>
		protected IProxyMediaEndpoint endpoint;
		protected EMediaEndpointType endpointType;
		protected EMediaEndpointSubType endpointSubType;

        private IDisposable storeSubscription;
        private ObservableItemCollection<ISectionViewModel> sections;
        private IUpdateableProblemSolutionViewModel problemSolutionViewModel;
        private bool filterModeActive;
        private string filterTerm;

        /// <summary>
        /// For example, the placeholder "Search" and the endpoint name "Radio" give "Search Radio";
        /// with no endpoint, only the placeholder is shown.
        /// </summary>
        public string SearchBarText => endpoint == null ? textProvider.Text("Search.SearchBar.Placeholder", "Search") : $"{textProvider.Text("Search.SearchBar.Placeholder", "Search")} {endpoint.Name}";
        public virtual ESearchBarMode SearchBarMode { get; } = ESearchBarMode.Filter;

        protected SectionedViewModel() : base()
        {
            // Starts in Loading. Every state change calls DidMoveToState, which raises the state
            // and message properties.
            viewModelState = new ViewModelStateComponent<EEndpointViewModelState>(EEndpointViewModelState.Loading, DidMoveToState);
            cancellationTokenSource = new ResetableCancellationTokenSource();
            endpointAvailabilityManager = Mvx.IoCProvider.Resolve<IEndpointAvailabilityManager>();
            sections = new ObservableItemCollection<ISectionViewModel>();
        }

		public override void OnInitialized()
		{
			// Created before subscribing, because the subscription callback can reach MoveToState
			// and SetUnavailable, which both use it.
			problemSolutionViewModel = new ProblemSolutionsViewModel(this, store, log, textProvider);

            storeSubscription = endpointAvailabilityManager.SubscribeForChangesOn(MediaEndpointId, (isPresent, endpoint) =>
            {
                try
                {
                    MediaEndpointState mediaEndpoint = null;
                    // A missing cache entry leaves mediaEndpoint null. That gives an empty title
                    // and an Error state in UpdateMediaEndpoint. Exceptions here are logged, not
                    // rethrown.
                    store.GetState().Browse.MediaEndpointCache.TryGetValue(MediaEndpointId, out mediaEndpoint);

                    PageTitle = mediaEndpoint?.Name ?? string.Empty;

                    UpdateMediaEndpoint(endpoint, mediaEndpoint);
                }
                catch (Exception e)
                {
                    log.With(nameof(SectionedViewModel<TVMParam>), "OnEndpointUpdated").Write("Subscription failed.", e);
                }
            });

            // Retry reloads sections for the current endpoint without resetting the cancellation
            // source.
            CommandRetry = new MvxCommand(() =>
            {
                MoveToState(EEndpointViewModelState.Loading);
                GetSections(UpdateSections);
            });
		}

		/// <summary>
		/// False when there are no sections.
		/// </summary>
		public bool SupportsContentFiltering => Sections?.Any(section => section.SupportsContentFiltering) == true;

		public virtual bool FilterModeActive
        {
            get => filterModeActive;
            set => SetProperty(ref filterModeActive, value);
		}

        public string FilterTerm
        {
            get => filterTerm;

            set
            {
                SetProperty(ref filterTerm, value);

                // The term is pushed into every current section. Sections added later receive
                // it when they are added.
                foreach (var section in Sections)
                {
                    section.FilterTerm = value;
                }
			}
        }

        public EEndpointViewModelState ViewModelState => viewModelState.CurrentState;
        public string ErrorMessageText => viewModelState.StateMessage;

        public virtual void DidMoveToState(EEndpointViewModelState newState, string statusMessage)
        {
            RaisePropertyChanged(nameof(ViewModelState));
            RaisePropertyChanged(nameof(ErrorMessageText));
        }

        public ObservableItemCollection<ISectionViewModel> Sections
        {
            get => sections;
            private set => SetProperty(ref sections, value);
        }

        public string SourceId => Parameters.SourceId;
        public string MediaEndpointId => Parameters.MediaEndpointId;
		public IProblemSolutionsViewModel ProblemSolutionsViewModel => problemSolutionViewModel;

		public IMvxCommand CommandRetry { get; private set; }
        protected CancellationToken CancellationToken => cancellationTokenSource.Token;
        public IMvxCommand CommandEngageFilterMode { get; private set; }
        public IMvxCommand CommandShowFeatureDisabledMessage { get; private set; }

        private void UpdateMediaEndpoint(IProxyMediaEndpoint endpoint, MediaEndpointState endpointState)
        {
            //Don't need to reset if we're transitioning from connected to connected.
            if (this.endpoint == endpoint && endpoint != null) return;

            // A null cache entry moves to Error. A non-null endpoint is not kept in that case,
            // so a later update for it is not skipped.
            if (endpointState == null)
            {
                MoveToState(EEndpointViewModelState.Error);
            }

            // The reset happens before any new fetch, so the sections requested below take their
            // token from the reset source.
            cancellationTokenSource.Reset();
            this.endpoint = endpoint;

            // For example, a new endpoint with a cache entry goes to Loading and fetches. A new
            // endpoint without one ends in Error with the field cleared. A null endpoint sets both
            // types to Unknown and shows the unavailable message; if its cache entry is also
            // missing, it first moves to Error.
            if (this.endpoint != null)
            {
                if (endpointState == null)
                {
                    this.endpoint = null;
                    return;
                }

                //Not all endpoints we interact with are discovered via ohNet.
                endpointType = endpointState.Type;
                endpointSubType = endpointState.SubType;

                MoveToState(EEndpointViewModelState.Loading);
                GetSections(UpdateSections);
            }
            else
            {
                endpointType = EMediaEndpointType.Unknown;
                endpointSubType = EMediaEndpointSubType.Unknown;
                SetUnavailable();
            }
        }

        private void UpdateSections(IReadOnlyList<ISectionViewModel> newSections)
        {
            // Old sections are disposed even when the fetch failed, so a null result leaves the
            // list empty in the Error state.
            DisposeExistingSections();

            if (newSections == null)
            {
				MoveToState(EEndpointViewModelState.Error, errorMessage: textProvider.Text("General.Error", "Oops! Something went wrong."));
				return;
            }

            foreach (var section in newSections)
            {
                // The term is applied before adding, so new sections appear already filtered by
                // the current term.
                section.FilterTerm = filterTerm;
            }

            Sections.AddRange(newSections);

            if (newSections.Any())
            {
				MoveToState(EEndpointViewModelState.Contents);
			}
			else
			{
				MoveToState(EEndpointViewModelState.Empty);
			}
        }

		private void DisposeExistingSections()
		{
			if (Sections != null)
			{
				foreach (var section in Sections)
				{
					section.Dispose();
				}

				Sections.Clear();
			}
		}

		private void SetUnavailable()
        {
            DisposeExistingSections();

            problemSolutionViewModel.OnProblemEncountered(EProblemType.EndpointUnavailable, null);
            // Reports EndpointUnavailable directly and passes updateProblemOnError false, so
            // MoveToState does not also report EndpointError.
            MoveToState(EEndpointViewModelState.Error, updateProblemOnError: false, textProvider.Text("endpoint_Unavailable", "Music source unavailable"));
        }

        protected void MoveToState(EEndpointViewModelState newState, bool updateProblemOnError = true, string errorMessage = "")
        {
            viewModelState.MoveToState(newState, errorMessage, false);

            // Only an Error state with updateProblemOnError set reports an EndpointError problem.
            if (newState == EEndpointViewModelState.Error && updateProblemOnError)
            {
                problemSolutionViewModel.OnProblemEncountered(EProblemType.EndpointError, null);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The availability subscription is released before the token source, the problem
                // view model and the sections are disposed.
                storeSubscription?.Dispose();
                storeSubscription = null;

                cancellationTokenSource.Dispose();
                problemSolutionViewModel?.Dispose();
                problemSolutionViewModel = null;
                
                DisposeExistingSections();
            }
            
            base.Dispose(disposing);
        }

        /// <summary>
        /// Subclasses pass the callback a list of sections, or null to signal failure. It is called
        /// on retry and on each endpoint change that leads to loading.
        /// </summary>
        public abstract void GetSections(Action<IReadOnlyList<ISectionViewModel>> resultCallback);
    }
}
