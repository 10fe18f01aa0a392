using Redux;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using CyreTro.Os.App;

using bravarex.Core.Browse;
using bravarex.Core.Browse.Store;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Search.ViewModels.Helpers;
using bravarex.Core.Common.Snapshots;

#nullable enable

namespace bravarex.Core.Search.ViewModels
{
    // GlobalSearchHandler is the search handler used when searching across a search scope comprised of multiple endpoints.
    internal class GlobalSearchHandler : ISearchHandler
    {
        public GlobalSearchHandler(ISearchHost searchHost, IStore<AppState> store, ITagManager tagManager, IGroupedEndpointCollection? endpointCollection)
        {
            this.searchHost = searchHost;
            this.tagManager = tagManager;
            this.endpointCollection = endpointCollection;

            // DistinctUntilChanged on the anonymous tag-and-text pair lets an update through only
            // when the tag or the text differs from the previous one.
            storeSubscription = store.Select(state => new { state.Search.SearchTag, state.Search.SearchText }).DistinctUntilChanged().Subscribe(state =>
            {
                // NB: We dispatch inbound search text and tag changes via this != endpoint specific ViewModel methods
                // in order to allow for global searchs to be recorded for history in-sync.
                searchHost.SignalSearchQueryChanged(state.SearchText, state.SearchTag);
            });

            // Without an endpoint collection no endpoint list is ever signalled, so the view model
            // stays in NoSearchableEndpoints.
            if (this.endpointCollection != null)
            {
                endpointListChangedWatcher = this.endpointCollection.OnCollectionChanged.Subscribe(OnEndpointListChanged);

                // Watch for MediaEndpointCache changes too: grouped endpoint add/remove
                // doesn't always correspond 1:1 with MEP cache operations, so SearchableEndpoints
                // (which filters by both cache entry and SupportsSearch) can change without a
                // matching grouped endpoint event.
                endpointCacheWatcher = store
                    .Select(s => s.Browse.MediaEndpointCache)
                    .DistinctUntilChanged()
                    .Subscribe(_ => UpdateEndpointList());
            }
        }

        public IReadOnlyList<ITag> GetMediaFilters(IEnumerable<ITag> scopeTags)
        {
            // The Top tag is removed from the filters because global search never runs against
            // Top.
            return scopeTags.OrderBy(t => t.Name).Where(t => t.Id != tagManager.Audio.Top.Id).ToList();
        }

        public bool IsSearchTagValid(IEnumerable<ITag> scopeTags, ITag searchTag)
        {
            // NB: Global searches do not search across anything ~outside~ the Top tag scope, so if searchTag coming in is set to
            // top (which *can* happen because global searches are live updated i.e. search happens as you type) that is invalid.
            if (searchTag == tagManager.Audio.Top) return false;
            foreach (var tag in scopeTags)
            {
                if (tag == searchTag) return true;
            }
            return false;
        }

        public ITag? GetDefaultSearchTag(IEnumerable<ITag> scopeTags)
        {
            // For global search, we default to the first filter in the carousal, but NOT if that filter happens to be the 'Top'
            // tag; we do not support 'global search of everything' intentionally because it is less discoverable.
            //
            // NB: Satisfying this condition should always yield a state with at least one filter. (DLNA servers and CyreTro RAAT
            // will ensure this is the case. We should never see an endpoint with only the 'Top' tag in its scope.)
            foreach (var tag in scopeTags)
            {
                // Returns the first non-Top tag in scope order, not in the name-sorted filter
                // order.
                if (tag != tagManager.Audio.Top) return tag;
            }
            // Null when the scope holds only Top or nothing at all; UpdateEndpointResults then
            // sets SearchTag to null.
            return null;
        }

        public SearchViewModel.ESearchVMState GetViewModelStateForWhenSearchTermPresent()
        {
            // NB: This is correct for global searches, but not single search terms.
            return SearchViewModel.ESearchVMState.Results;
        }

        public void OnSearchResultsChanged(IReadOnlyList<ISearchSectionMatchesViewModel> resultSections)
        {
            // NB: Global search handlers don't need to monitor any results to publish status, so we
            // want to silence the search scoping logic.
        }

        public void OnSearchActivatedChanged(bool isActive)
        {
            // NB: Unlike single source searches, we don't need to take specific action on activating/ deactivating
            // global search.
        }

        private void OnEndpointListChanged(GroupedEndpointCollectionChangedEventArgs args)
        {
            // NB: We use a subset of change-update messages from the media endpoint collection which tells us when to
            // rebuild the searchable endpoint-id list. We could rebuild for any/ every change update, but this
            // seems more precise.
            if (args.Type == GroupedEndpointCollectionChangedEventArgs.Action.ItemAdded ||
                args.Type == GroupedEndpointCollectionChangedEventArgs.Action.ItemRemoved)
            {
                UpdateEndpointList();
            }
        }

        private void UpdateEndpointList()
        {
            Do.Assert(endpointCollection != null);

            var ids = new List<string>(endpointCollection.ViewModels.Count);
            foreach (var viewModels in endpointCollection.ViewModels)
            {
                ids.Add(viewModels.EndpointId);
            }
            searchHost.SignalSearchableEndpointsChanged(ids);
        }

        public void Dispose()
        {
            storeSubscription.Dispose();
            endpointCacheWatcher?.Dispose();
            endpointListChangedWatcher?.Dispose();
            GC.SuppressFinalize(this);
        }

        private readonly ISearchHost searchHost;
        private readonly ITagManager tagManager;
        private readonly IDisposable storeSubscription;
        private readonly IDisposable? endpointCacheWatcher;
        private readonly IDisposable? endpointListChangedWatcher;
        private readonly IGroupedEndpointCollection? endpointCollection;
    }

    internal class SingleSourceSearchHandler : ISearchHandler
    {
        public SingleSourceSearchHandler(ISearchHost searchHost, IStore<AppState> store, ITagManager tagManager, string endpointId)
        {
            this.searchHost = searchHost;
            this.tagManager = tagManager;

            storeSubscription = store.Select(state => new { state.Search.SearchTag, state.Search.SearchText }).DistinctUntilChanged().Subscribe(state =>
            {
                OnSearchStateChanged(state.SearchText, state.SearchTag);
            });

            // The endpoint is signalled now and on each MediaEndpointCache change, as its entry
            // (whether it supports search) may come or change later, e.g. once signed in.
            endpointCacheWatcher = store.Select(s => s.Browse.MediaEndpointCache).DistinctUntilChanged().Subscribe(_ => searchHost.SignalSearchableEndpointsChanged([endpointId]));
        }

        public IReadOnlyList<ITag> GetMediaFilters(IEnumerable<ITag> scopeTags)
        {
            // Top is sorted first, then the other tags by name.
            return scopeTags.OrderByDescending(t => t.Id == tagManager.Audio.Top.Id).ThenBy(t => t.Name).ToList();
        }

        public bool IsSearchTagValid(IEnumerable<ITag> scopeTags, ITag searchTag)
        {
            foreach (var tag in scopeTags)
            {
                if (tag == searchTag) return true;
            }
            return false;
        }

        public virtual ITag? GetDefaultSearchTag(IEnumerable<ITag> scopeTags)
        {
            // We default to the first (maybe only) filter suitable for the endpoint.
            return scopeTags.FirstOrDefault();
        }

        public SearchViewModel.ESearchVMState GetViewModelStateForWhenSearchTermPresent()
        {
            // Until a result section exists, a present search term is shown as Loading.
            if (resultsViewModel == null) return SearchViewModel.ESearchVMState.Loading;

            var viewModelState = resultsViewModel.EndpointViewModelState switch
            {
                EEndpointViewModelState.Loading => SearchViewModel.ESearchVMState.Loading,
                EEndpointViewModelState.Contents => SearchViewModel.ESearchVMState.Results,
                EEndpointViewModelState.Empty => SearchViewModel.ESearchVMState.NoResults,
                _ => SearchViewModel.ESearchVMState.Error,
            };
            return viewModelState;
        }

        public void OnSearchResultsChanged(IReadOnlyList<ISearchSectionMatchesViewModel> resultSections)
        {
            // NB: It's possible for the results view model to be replaced (via query/ tag update) whilst the carousel is mid transition. In this
            // case we want to (de)subscribe accordingly.
            if (resultsViewModel != null)
            {
                resultsViewModel.PropertyChanged -= OnResultsViewModelPropertyChanged;
                resultsViewModel = null;
            }

            if (resultSections.Count > 0)
            {
                resultsViewModel = resultSections[0];
                resultsViewModel.PropertyChanged += OnResultsViewModelPropertyChanged;
            }

            // NB: We need to update results and state here because this could be a query result with no endpoint view model state or snapshot changes.
            searchHost.SignalResultsChanged();
            searchHost.SignalStateChanged();
        }

        private void OnResultsViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // An empty property name means all properties changed, so both results and state
                // are refreshed.
                case "":
                    {
                        searchHost.SignalResultsChanged();
                        searchHost.SignalStateChanged();
                        break;
                    }
                case nameof(IEndpointViewModel.EndpointViewModelState):
                    {
                        searchHost.SignalStateChanged();
                        break;
                    }
                case nameof(SearchSectionMatchesViewModel.Snapshot):
                    {
                        searchHost.SignalResultsChanged();
                        break;
                    }
            }
        }

        protected virtual void OnSearchStateChanged(String query, ITag tag)
        {
            // NB: We need to dispatch search changes (as from the UI) through the search view model to capture recent search info.
            searchHost.SignalSearchQueryChanged(query, tag);
        }

        public virtual void OnSearchActivatedChanged(bool IsActive) { }

        public ISearchSectionMatchesViewModel? ResultsViewModel => resultsViewModel;
        /// <summary>
        /// Null when there is no result section. The cast throws if a section does not implement
        /// ISnapshotViewModel.
        /// </summary>
        public IVirtualSnapshot<IMediaDatum>? ResultsSnapshot => ((ISnapshotViewModel<IMediaDatum>?)resultsViewModel)?.Snapshot;

        public void Dispose()
        {
            storeSubscription.Dispose();
            endpointCacheWatcher.Dispose();
            if (resultsViewModel != null)
            {
                resultsViewModel.PropertyChanged -= OnResultsViewModelPropertyChanged;
                resultsViewModel = null;
            }
            GC.SuppressFinalize(this);
        }

        private readonly ISearchHost searchHost;
        private readonly ITagManager tagManager;
        private readonly IDisposable storeSubscription;
        private readonly IDisposable endpointCacheWatcher;
        private ISearchSectionMatchesViewModel? resultsViewModel;
    }

    internal class FixedTermSingleSourceSearchHandler : SingleSourceSearchHandler
    {
        public FixedTermSingleSourceSearchHandler(ISearchHost searchHost, IStore<AppState> store, ITagManager tagManager, string endpointId, string searchTerm, ITag searchType)
            : base(searchHost, store, tagManager, endpointId)
        {
            this.store = store;
            this.searchHost = searchHost;
            // The base constructor has already signalled the endpoint, before these fields are
            // set. A default-tag lookup during that signal would return null.
            this.searchType = searchType;
            this.searchTerm = searchTerm;
        }

        public override ITag? GetDefaultSearchTag(IEnumerable<ITag> scopeTags)
        {
            return searchType;
        }

        protected override void OnSearchStateChanged(string query, ITag tag)
        {
            // Whatever query arrives from the store, the fixed term is passed on to the view
            // model, so the bar always shows the preset.
            searchHost?.SignalSearchQueryChanged(searchTerm, tag);
        }

        public override void OnSearchActivatedChanged(bool isActive)
        {
            if (isActive)
            {
                // Dispatching an empty query first makes the store change even when the preset is
                // already set, so DistinctUntilChanged lets the second dispatch through and
                // results are rebuilt on each activation.
                store?.Dispatch(new Store.SetSearchConfiguration(searchType, String.Empty));
                store?.Dispatch(new Store.SetSearchConfiguration(searchType, searchTerm));
            }
        }

        private readonly string searchTerm;
        private readonly IStore<AppState>? store;
        private readonly ISearchHost? searchHost;
        private readonly ITag searchType;
    }
}
