/*
 * Turns search-bar input into store dispatches and store changes back into per-endpoint result
 * view models and one ESearchVMState for the view. Typed text goes through SearchText to the
 * typing moderator, then to DispatchSearchChanges, which dispatches SetSearchConfiguration. The
 * handler picked in OnInitialized sees that store change and calls SignalSearchQueryChanged. That
 * call runs UpdateEndpointResults, then OnSearchResultsChanged on the handler, and finally
 * SignalStateChanged. The handler also reports endpoint ids through
 * SignalSearchableEndpointsChanged, which recomputes the shared tag scope. OnInitialized must set
 * searchHandler before most members run, and nothing is rebuilt until CommandSetSearchActive sets
 * isActive to true.
 */
using MvvmCross.Commands;
using CyreTro.Os.App;
using meldaTo;
using Redux;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using bravarex.Core.Browse;
using bravarex.Core.Browse.Store;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Common.Snapshots;
using bravarex.Core.Search.Store;
using bravarex.Core.Search.ViewModels.Helpers;
using bravarex.Core.ValueConverters.MediaMetadata;

namespace bravarex.Core.Search.ViewModels
{
    public class SearchViewModel : BravarexViewModelBase<ISearchViewModelParams>, ISearchViewModel, ISearchHost
    {
        /// <summary>
        /// SignalStateChanged chooses among these values on each call; Inactive is both the
        /// starting value and the fallback when no text is set and the bar is not being edited.
        /// </summary>
        public enum ESearchVMState
        {
            Inactive = 0,
            RecentSearches = 1,
            Loading = 2,
            NoRecentSearches = 3,
            NoResults = 4,
            Results = 5,
            Error = 6,
            NoSearchableEndpoints = 7,
        }

        /// <summary>
        /// Passed to PruneRecentSearches each time OnInitialized runs with parameters.
        /// </summary>
        private const uint kMaxSearchHistory = 100;
        /// <summary>
        /// Default quiet period in milliseconds given to the typing moderator; the constructor
        /// argument overrides it.
        /// </summary>
        internal const uint kDurationTypingModeratorPeriod = 1000;

        public ESearchVMState State { get; private set; }

        public IMvxCommand<bool> CommandSetSearchActive { get; }
        public Action<string> UpdateSearchBarTextHandler { get; set; }
        public IMvxCommand CommandClearSearch { get; }
        public IMvxCommand<ITag> SelectSearchTagCommand { get; }
        public IMvxCommand CommandOpenAddMusicSources { get; }
        public IMvxCommand CommandCancelSearch { get; }
        public IMvxCommand CommandOnSearchEditingStarted { get; }
        public IMvxCommand CommandOnSearchEditingStopped { get; }

        /// <summary>
        /// Recomputed on every read from the current scope, with ordering and filtering left to the
        /// handler, so it needs OnInitialized to have set a handler first.
        /// </summary>
        public IEnumerable<ITag> MediaFilters => searchHandler.GetMediaFilters(searchScope);
        public ObservableCollection<SearchSectionMatchesViewModel> EndpointSearchResults { get; }

        // One view model (and store subscription) per search scope; a new scope makes a new one.
        public IRecentSearchesViewModel RecentSearches => recentSearches ??= new RecentSearchesViewModel(searchScope, this, () => SignalStateChanged(), textProvider);

        /// <summary>
        /// Only UpdateEndpointResults sets this, with the tag the handler accepts or its default;
        /// user tag picks go to the store instead.
        /// </summary>
        public ITag SearchTag
        {
            get => searchTag;
            private set => SetProperty(ref searchTag, value);
        }

        public string SearchText
        {
            get => searchText;
            set
            {
                if (SetProperty(ref searchText, value))
                {
                    // Runs only when the value really changed; the moderator was built with
                    // DispatchSearchChanges as its callback, so typing reaches the store through
                    // that method.
                    typingModerator.Signal();
                }
            }
        }

        public bool ShowCancelButton
        {
            get => showCancelButton;
            set => SetProperty(ref showCancelButton, value);
        }

        public bool IsSingleSourceSearch => Parameters.SingleSourceSearch;

        public SearchViewModel(uint aModerationTimeoutInMs = kDurationTypingModeratorPeriod)
            : base(null, null, null, null, null)
        {
            // With no endpoints yet, SignalStateChanged reports NoSearchableEndpoints until a
            // handler signals at least one searchable endpoint.
            isActive = false;
            searchScope = Array.Empty<ITag>();
            searchableMediaEndpoints = Array.Empty<MediaEndpointState>();
            searchText = string.Empty;
            currentSearchTerm = string.Empty;
            tagManager = new TagManager();
            SearchTag = tagManager.Audio.Top;
            EndpointSearchResults = new ObservableCollection<SearchSectionMatchesViewModel>();
            State = ESearchVMState.Inactive;

            typingModerator = new ModeratorWaitUntilQuiet(aModerationTimeoutInMs, DispatchSearchChanges);

            CommandOpenAddMusicSources = new MvxCommand(() => BrowseNavigationHandler.NavigateToAddMusicSourceBrowse(NavigationService));
            CommandClearSearch = new MvxCommand(PerformClearSearch);
            SelectSearchTagCommand = new MvxCommand<ITag>(PerformSelectSearchTag, CanPerformSelectSearchTag);
            CommandCancelSearch = new MvxCommand(() =>
            {
                SearchText = string.Empty;
                SignalStateChanged();
            });
            CommandOnSearchEditingStarted = new MvxCommand(() =>
            {
                searchBarEditing = true;
                SignalStateChanged();
            });
            CommandOnSearchEditingStopped = new MvxCommand(() =>
            {
                searchBarEditing = false;
                SignalStateChanged();
            });
            CommandSetSearchActive = new MvxCommand<bool>(active =>
            {
                // Only the flag and the handler are updated here; results are rebuilt on the next
                // query or endpoint signal, because UpdateEndpointResults does nothing while
                // inactive and SignalSearchQueryChanged does nothing while inactive.
                isActive = active;
                searchHandler?.OnSearchActivatedChanged(isActive);
            });

            PageSubtitle = textProvider.Text("header_search", "Search");
        }

        public override void OnInitialized()
        {
            // Without parameters no handler is created, so members that dereference searchHandler
            // must not be used.
            if (Parameters == null) return;

            store.Dispatch(new PruneRecentSearches(kMaxSearchHistory));

            if (Parameters is SingleSourceSearchViewModelParams singleSourceParams)
            {
                // Each handler gets this instance as its ISearchHost and calls back into the
                // Signal methods below.
                searchHandler = new SingleSourceSearchHandler(this, store, tagManager, singleSourceParams.EndpointId);
            }
            else if (Parameters is GlobalSearchViewModelParams globalParams)
            {
                searchHandler = new GlobalSearchHandler(this, store, tagManager, globalParams.EndpointCollection);
            }
            else if (Parameters is FixedTermSingleSourceSearchViewModelParams fixedTermParams)
            {
                searchHandler = new FixedTermSingleSourceSearchHandler(this, store, tagManager, fixedTermParams.EndpointId, fixedTermParams.SearchTerm, fixedTermParams.SearchType);
            }

            // Fails if Parameters matched none of the three handled parameter types.
            Do.Assert(searchHandler != null);
        }

        public IVirtualSnapshot<IMediaDatum> SingleSourceResultsSnapshot
        {
            get => singleSourceSearchResults;
            private set => SetProperty(ref singleSourceSearchResults, value);
        }

        public ISearchSectionMatchesViewModel SingleSourceResultsViewModel
        {
            get => singleSourceSearchResultViewModel;
            private set => SetProperty(ref singleSourceSearchResultViewModel, value);
        }

        private void PerformClearSearch()
        {
            // A fixed-term search keeps its term, so clearing it dispatches nothing.
            if (searchHandler is FixedTermSingleSourceSearchHandler) return;
            store.Dispatch(new SetSearchConfiguration(SearchTag, string.Empty));
        }

        private void PerformSelectSearchTag(ITag selectedTag)
        {
            // Picking the current tag again dispatches nothing; because of the null-conditional
            // ids, two null tags also count as equal.
            if (selectedTag?.Id == SearchTag?.Id) return;
            // The text is kept so only the tag changes; the view model picks the new tag up when
            // the handler reports the store change back.
            store.Dispatch(new SetSearchConfiguration(selectedTag, SearchText));
        }

        private bool CanPerformSelectSearchTag(ITag selectingTag)
        {
            // Returns false while the scope is empty, so no tag can be picked before searchable
            // endpoints are known.
            return searchScope?.Any() == true && searchScope.Contains(selectingTag);
        }

        private void ResultSelected(IMediaDatum mediaDatum)
        {
            if (string.IsNullOrEmpty(SearchText))
            {
                log.With(nameof(SearchViewModel), nameof(ResultSelected)).
                    Write("Attempted to add a recent search with no search text...");
                return;
            }

            var result = mediaDatum as IMediaDatum;
            Do.Assert(result != null, "We can only record recent searches here as a datum");

            // A datum that has no type tags is recorded as a track.
            var resultType = result.Type.Any() ? result.Type.FirstOrDefault() : tagManager.Audio.Track;
            var browseId = result[tagManager.Browse.Id]?.Value;
            var title = MediaMetadataTitleValueConverter.Convert(result, tagManager);
            var imageUri = MediaMetadataArtworkValueConverter.Convert(result, EDesiredArtworkQuality.Default, false, tagManager);

            store.Dispatch(new RecordRecentSearch(SearchTag, resultType, browseId, title, imageUri));
        }

        private void OnSearchableEndpointsChanged(IReadOnlyList<string> searchableEndpointIds)
        {
            try
            {
                // Captured before the list is replaced so the comparison below can detect a
                // change.
                var oldEndpointIds = searchableMediaEndpoints.Select(mep => mep.MediaEndpointId).ToList();

                // NB: We _may_ still have stale MediaEndpointState objects in the cache after an endpoint list change broadcast due to the
                // abortion of subscription processing caused by throwing in consumption handlers...anyhow, the cache may include MEP states
                // that sit in the state whilst their endpoints are removed, but this is currently benign.
                //
                // We handle absent cache entries for endpoints here without triggering downstream logic, to ensure a correct state will be reached.
                var endpointCache = store.GetState().Browse.MediaEndpointCache;
                var newSearchableMediaEndpoints = new List<MediaEndpointState>(searchableEndpointIds.Count);
                foreach (var endpointId in searchableEndpointIds)
                {
                    // Ids with no cache entry, or whose entry does not support search, are
                    // dropped: for ids [A, B] where B has SupportsSearch false, the list becomes
                    // [A].
                    if (!endpointCache.TryGetValue(endpointId, out var endpointCacheEntry) || !endpointCacheEntry.SupportsSearch) continue;
                    newSearchableMediaEndpoints.Add(endpointCacheEntry);
                }

                searchableMediaEndpoints = newSearchableMediaEndpoints;

                // The scope, results and filters are recomputed only when the set of searchable
                // endpoints changes, including a swap of one endpoint for another with the same count.
                if (!oldEndpointIds.SequenceEqual(searchableMediaEndpoints.Select(mep => mep.MediaEndpointId)))
                {
                    searchScope = TagMap.SharedScope(searchableMediaEndpoints);
                    // Recent searches are bound to a scope, so the old view model is disposed; the
                    // RecentSearches getter rebuilds it on its next read.
                    recentSearches?.Dispose();
                    recentSearches = null;
                    // Passing the current tag keeps it if it is still valid in the new scope;
                    // otherwise the handler's default takes its place.
                    UpdateEndpointResults(SearchTag);

                    RaisePropertyChanged(() => MediaFilters);
                    RaisePropertyChanged(() => RecentSearches);

                    SignalStateChanged();
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed after logging, so searchableMediaEndpoints may
                // already hold the new list while the scope was never recomputed.
                log.With(nameof(SearchViewModel), nameof(OnSearchableEndpointsChanged)).Write("Failed.", ex);
            }
        }

        private SearchSectionMatchesViewModel CreateEndpointViewModel(MediaEndpointState mep)
        {
            // If TagMap yields no endpoint tag for the current search tag, null is returned, and
            // UpdateEndpointResults filters it out.
            var epTag = TagMap.EndpointTag(SearchTag, mep);
            if (epTag == null) return null;

            // SearchTag here is already the adjusted tag, since UpdateEndpointResults assigns it
            // before creating view models.
            var contentType = SectionContentTypeLookup.GetContentTypeForTag(mep.SubType, SearchTag.Id, true);
            var searchVMParams = new SearchSectionMatchesParams(SourceHandler, mep.MediaEndpointId, mep.Name, false, epTag.Id,
                SearchTag.Id, contentType, true, false, false);

            // ResultSelected is passed in so that picking a result records a recent search.
            var endpointVM = new SearchSectionMatchesViewModel(ResultSelected);
            endpointVM.Prepare(searchVMParams);
            return endpointVM;
        }

        private void DispatchSearchChanges()
        {
            void UpdateStore()
            {
                var tag = SearchTag;

                // A single-source search dispatches the Top tag unless the current results belong
                // to the one hard-coded endpoint id; with no results view model yet, the null id
                // differs from it, so Top is used.
                if (IsSingleSourceSearch && (SingleSourceResultsViewModel as IEndpointViewModel)?.MediaEndpointId != "airable.radio")
                {
                    tag = tagManager.Audio.Top;
                }

                store.Dispatch(new SetSearchConfiguration(tag, SearchText));
            }

            // The dispatch is queued on the main thread because the moderator's callback may run
            // elsewhere.
            InvokeOnMainThreadAsync(UpdateStore, true);
        }

        private void UpdateEndpointResults(ITag nextSearchTag)
        {
            // While inactive even SearchTag stays unchanged, so an inactive tag change is only
            // applied by a later query signal.
            if (!isActive) return;

            // For example, a global search given the Top tag fails IsSearchTagValid and gets the
            // first non-Top tag in the scope.
            var adjustedSearchTag = searchHandler.IsSearchTagValid(searchScope, nextSearchTag) ? nextSearchTag : searchHandler.GetDefaultSearchTag(searchScope);

            SearchTag = adjustedSearchTag;
            // The scope may have changed, so the view re-evaluates which tags can be selected.
            SelectSearchTagCommand.RaiseCanExecuteChanged();

            var searchResults = searchableMediaEndpoints
                .Select(mep => CreateEndpointViewModel(mep))
                .Where(vm => vm != null)
                .ToList();

            // The handler sees the new sections before the old ones are disposed; a single-source
            // handler moves its PropertyChanged subscription to the first new section here.
            searchHandler.OnSearchResultsChanged(searchResults);

            // Old view models are disposed before the collection is cleared, so the collection
            // never holds disposed entries.
            foreach (var oldViewModel in EndpointSearchResults) oldViewModel.Dispose();

            EndpointSearchResults.Clear();
            foreach (var vm in searchResults) EndpointSearchResults.Add(vm);
        }

        public void SignalStateChanged()
        {
            var nextState = State;
            bool isValidSearchBarContent = !string.IsNullOrEmpty(SearchText) && SearchTag != null;
            // The endpoint check comes first, so with no searchable endpoints any typed text is
            // ignored.
            if (searchableMediaEndpoints.Count == 0)
            {
                nextState = ESearchVMState.NoSearchableEndpoints;
            }
            else if (isValidSearchBarContent)
            {
                nextState = searchHandler.GetViewModelStateForWhenSearchTermPresent();
            }
            else if (searchBarEditing)
            {
                // Reading RecentSearches may create its view model and store subscription here.
                nextState = RecentSearches.Searches.Any() ? ESearchVMState.RecentSearches : ESearchVMState.NoRecentSearches;
            }
            else
            {
                nextState = ESearchVMState.Inactive;
            }

            // hide cancel button on preset minis (single source with fixed unmodifiable content)
            var isFixedTerm = searchHandler is FixedTermSingleSourceSearchHandler;
            // ShowCancelButton is always reassigned, and SetProperty raises its change on its own,
            // while the notifications below fire only when State changes.
            ShowCancelButton = nextState != ESearchVMState.Inactive && !isFixedTerm;

            if (State != nextState)
            {
                State = nextState;
                // Having to explicitly raise that, if searchTerm is unchanged. Otherwise the prompt won't update correctly.
                RaisePropertyChanged(() => State);
                RaisePropertyChanged(() => SearchText);
                RaisePropertyChanged(() => EndpointSearchResults);
                CommandClearSearch.RaiseCanExecuteChanged();
            }
        }

        public void SignalResultsChanged()
        {
            Do.Assert(IsSingleSourceSearch);
            // The casts throw for a global handler; only single-source handlers, including the
            // fixed-term subclass, call this method.
            SingleSourceResultsViewModel = ((SingleSourceSearchHandler)searchHandler).ResultsViewModel;
            SingleSourceResultsSnapshot = ((SingleSourceSearchHandler)searchHandler).ResultsSnapshot;
        }

        public void SignalSearchableEndpointsChanged(IReadOnlyList<string> endpointIds) => OnSearchableEndpointsChanged(endpointIds);

        public void SignalSearchQueryChanged(String newQuery, ITag newSearchTag)
        {
            try
            {
                if (isActive)
                {
                    // Compares with currentSearchTerm, the last query applied, not with
                    // searchText, which typing changes before any dispatch.
                    var searchQueryChanged = currentSearchTerm != newQuery;
                    var searchTagChanged = SearchTag != newSearchTag;

                    Do.Assert(UpdateSearchBarTextHandler != null, "Search bar text handler not configured.");
                    // The bar text is pushed on every call, so the host must set
                    // UpdateSearchBarTextHandler before search is activated.
                    UpdateSearchBarTextHandler(newQuery);

                    if (searchTagChanged || searchQueryChanged)
                    {
                        // A change to either the text or the tag rebuilds all endpoint results
                        // with the incoming tag.
                        UpdateEndpointResults(newSearchTag);
                    }

                    if (searchQueryChanged)
                    {
                        currentSearchTerm = newQuery;
                    }

                    // Refresh text even if unchanged to ensure it matches last dispatched state (e.g. the user typed a search the endpoint doesn't acknowledge).
                    searchText = currentSearchTerm;

                    // The text field was written directly above, skipping the setter, so this
                    // restore neither signals the moderator nor dispatches again.
                    SignalStateChanged();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the store and the view model can drift apart
                // until the next query signal.
                log.With(nameof(SearchViewModel), nameof(SignalSearchQueryChanged)).Write("Error", ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The handler goes first, so its store subscriptions stop before the result view
                // models they report on are disposed.
                searchHandler?.Dispose();
                foreach (var vm in EndpointSearchResults) vm.Dispose();
                typingModerator.Dispose();
                recentSearches?.Dispose();
                // The list is emptied, so a late SignalStateChanged would report
                // NoSearchableEndpoints.
                searchableMediaEndpoints = Array.Empty<MediaEndpointState>();
            }
            base.Dispose(disposing);
        }

        private readonly ITagManager tagManager;
        private readonly ModeratorWaitUntilQuiet typingModerator;
        private ISearchHandler searchHandler;
        private RecentSearchesViewModel recentSearches;
        private ITag searchTag;
        private string searchText = string.Empty;
        private bool isActive = false;
        private bool searchBarEditing = false;
        private bool showCancelButton = false;
        private String currentSearchTerm = string.Empty;
        private IReadOnlyCollection<ITag> searchScope = Array.Empty<ITag>();
        private IReadOnlyList<MediaEndpointState> searchableMediaEndpoints = Array.Empty<MediaEndpointState>();

        IVirtualSnapshot<IMediaDatum> singleSourceSearchResults;
        private ISearchSectionMatchesViewModel singleSourceSearchResultViewModel;
    }
}
