/*
 * The constructor builds the grouped endpoint collection, the search view model and the commands.
 * OnInitialized then prepares search over that same collection and subscribes to the store, so
 * ViewModelState follows whether any endpoint is configured. Collection updates are handed to
 * InvokeOnMainThread. Dispose releases the store subscription, the search view model and the
 * collection.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using bravarex.Core.Browse.ViewModels.MediaEndpointCells;
using bravarex.Core.Common;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Navigation;
using bravarex.Core.Search.ViewModels;
using CyreTro.Os.App;
using meldaTo;
using MvvmCross.Commands;
using Redux;

namespace bravarex.Core.Browse.ViewModels
{
    /// <summary>
    /// The Browse tab: the configured music sources in their groups, a global search over them,
    /// and the way to add more sources.
    /// </summary>
    public class BrowseViewModel : BravarexViewModelBase<DefaultViewModelParams>, IBrowseViewModel
    {
        private readonly ConfiguredGroupedEndpointCollection mediaEndpoints;
        private readonly SearchViewModel searchViewModel;
        private IDisposable configuredSubscription;
        private EBrowseViewModelState viewModelState;

        public BrowseViewModel(ILog log, IStore<AppState> store, ILocalisedTextProvider textProvider, INavigationService navigationService, ICurrentRoomDetailProvider currentRoomDetailProvider)
            : base(log, store, textProvider, navigationService, currentRoomDetailProvider)
        {
            // This is the starting state shown until the store subscription made in OnInitialized
            // reports otherwise.
            viewModelState = EBrowseViewModelState.NoConfiguredEndpoints;

            // A streaming service cell that needs a login opens the selected room's login page.
            var cellViewModelFactory = new MediaEndpointCellViewModelFactory(this.store, this.log, NavigationService, this.textProvider,
                id => BrowseNavigationHandler.NavigateToStreamingServiceLoginProblemSolution(NavigationService, id));
            // The collection receives a main-thread invoker so that its changes reach bound views
            // on the UI thread.
            mediaEndpoints = new ConfiguredGroupedEndpointCollection(action => InvokeOnMainThread(action), this.store, this.log, cellViewModelFactory);
            searchViewModel = new SearchViewModel();

            CommandOpenConfigureMusicSources = new MvxCommand(() => NavigationService.NavigateInto(SourceHandler, BrowseNavigationHandler.kAddMediaSourcesRoute));
            CommandSelectMediaEndpoint = new MvxCommand<IMediaEndpointCellViewModel>(cell => NavigationService.NavigateInto(SourceHandler, cell.EndpointId));
            // Toggling search only forwards to the search view model's own command.
            CommandSetSearchActive = new MvxCommand<bool>(active => searchViewModel.CommandSetSearchActive.Execute(active));
        }

        public EBrowseViewModelState ViewModelState
        {
            get => viewModelState;
            private set => SetProperty(ref viewModelState, value);
        }

        public IGroupedEndpointCollection MediaEndpoints => mediaEndpoints;
        public IMvxCommand CommandOpenConfigureMusicSources { get; }
        public IMvxCommand<IMediaEndpointCellViewModel> CommandSelectMediaEndpoint { get; }
        public ISearchViewModel SearchViewModel => searchViewModel;
        public IMvxCommand<bool> CommandSetSearchActive { get; }

        public override void OnInitialized()
        {
            PageTitle = textProvider.Text("Browse.Title", "Browse");
            // Search is prepared with the same collection the tab shows, so a global search covers
            // exactly the configured endpoints.
            searchViewModel.Prepare(new GlobalSearchViewModelParams(SourceHandler, RouteSegment, mediaEndpoints));

            // DistinctUntilChanged keeps only the switches between empty and non-empty. For
            // example, going from two endpoints to three emits nothing, while removing the last
            // one moves the state to NoConfiguredEndpoints.
            configuredSubscription = store.Select(state => state.Browse.ConfiguredMediaEndpoints.Any())
                .DistinctUntilChanged()
                .Subscribe(any => ViewModelState = any ? EBrowseViewModelState.HasConfiguredEndpoints : EBrowseViewModelState.NoConfiguredEndpoints);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The null check covers disposal before OnInitialized ever ran, when there is no
                // subscription yet.
                configuredSubscription?.Dispose();
                searchViewModel.Dispose();
                mediaEndpoints.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
