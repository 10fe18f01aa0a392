/*
 * Reduces search actions into a new SearchState and writes the recent-search list to the fallback
 * search settings whenever something changed. Reduce sends each action to a private handler, then
 * passes the action to an embedded navigation reducer and rebuilds the state with the resulting
 * navigation state. Handlers copy the recent list before changing it, so the previous state stays
 * untouched. Recording a search never adds a second entry with the same tag and case-insensitive
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace bravarex.Core.Search.Store
{
    using bravarex.Core.Navigation.Store;
    using bravarex.Core.Settings.Application;
    using meldaTo;

    internal class SearchReducer
    {
        private readonly ISearchSettings fallbackSettings;
        private readonly INavigationReducerComponent navigationReducer;

        public SearchReducer(ILog log, ISearchSettings fallbackSettings)
        {
            this.fallbackSettings = fallbackSettings;
            this.navigationReducer = new NavigationReducerComponent(log, "Search", true);
        }

        public SearchState Reduce(SearchState state, Redux.IAction action)
        {
            // Handlers return a new object whenever they run, so comparing references with state
            // below shows whether the switch handled the action.
            SearchState updated = state;
            ComponentNavigationState navigationState = null;

            switch (action)
            {
                case global::Core.Common.Redux.PrepareForStartup a:
                    {
                        // On startup the navigation state comes from PrepareForStartup instead of
                        // Reduce, and the search text is cleared while the tag and recent list are
                        // kept.
                        navigationState = navigationReducer.PrepareForStartup(updated.NavigationState, a);
                        updated = ClearSearchTerm(state);
                        break;
                    }
                case AppUpdated a:
                    {
                        // An app update resets everything, the recent list included, and setting
                        // navigationState here keeps this action away from the navigation reducer
                        // below.
                        navigationState = ComponentNavigationState.Empty;
                        updated = this.AppUpdated(state);
                        break;
                    }
                case SetSearchConfiguration a:
                    {
                        updated = this.SetSearchConfiguration(state, a);
                        break;
                    }
                case ClearRecentSearches a:
                    {
                        updated = this.ClearRecentSearches(state, a);
                        break;
                    }
                case PruneRecentSearches p:
                    {
                        updated = this.PruneRecentSearches(state, p);
                        break;
                    }
                case RecordRecentSearch r:
                    {
                        updated = this.RecordRecentSearch(state, r);
                        break;
                    }
                case RemoveRecentSearch r:
                    {
                        updated = this.RemoveRecentSearch(state, r);
                        break;
                    }
            }

            // Every handled action counts as a change, even one that leaves the contents equal,
            // such as recording a search already at the top.
            bool settingsChanged = !ReferenceEquals(updated, state);
            navigationState = navigationState ?? this.navigationReducer.Reduce(updated.NavigationState, action);
            settingsChanged |= !ReferenceEquals(navigationState, updated.NavigationState);

            // A fresh SearchState is built for every action, so the caller never gets back the
            // reference it passed in.
            updated = new SearchState(updated.SearchTag, updated.SearchText, updated.RecentSearches, navigationState);

            // Only the recent list is persisted; the tag, text and navigation state are not
            // written.
            if (settingsChanged)
            {
                UpdateSettings(updated);
            }

            return updated;
        }

        private SearchState AppUpdated(SearchState state)
        {
            return new SearchState();
        }


        private SearchState SetSearchConfiguration(SearchState state, SetSearchConfiguration action)
        {
            return new SearchState(action.SearchTag, action.SearchText, state.RecentSearches, state.NavigationState);
        }

        private SearchState RecordRecentSearch(SearchState state, RecordRecentSearch action)
        {
            // Example: for [A, B, C] and a search matching C (same tag, text differing only in
            // case) the result is [C, A, B], and C keeps its original Id and image. A search
            // matching nothing gives [N, A, B, C]. A match already at index 0 leaves the order
            // unchanged.
            var updated = new List<RecentSearchState>(state.RecentSearches);

            var newRecord = new RecentSearchState(Guid.NewGuid(), action.SearchText, action.TagId, action.ItemType, action.ItemID, true, action.ImageURI);
            var index = updated.FindIndex(r => IdenticalSearchRecord(newRecord, r));

            if (index == -1)
            {
                updated.Insert(0, newRecord);
            }
            else if (index != 0)
            {
                var search = updated[index];
                updated.RemoveAt(index);
                updated.Insert(0, search);
            }

            return new SearchState(state.SearchTag, state.SearchText, updated, state.NavigationState);
        }

        /// <summary>
        /// Two records match when their tag Ids are equal and their texts are equal under the
        /// current culture, ignoring case; item type, item ID and image are not compared.
        /// </summary>
        private static bool IdenticalSearchRecord(RecentSearchState a, RecentSearchState b)
        {
            if (a.TagId != b.TagId)
            {
                return false;
            }

            return string.Compare(a.SearchText, b.SearchText, StringComparison.CurrentCultureIgnoreCase) == 0;
        }

        private SearchState RemoveRecentSearch(SearchState state, RemoveRecentSearch action)
        {
            var updated = new List<RecentSearchState>(state.RecentSearches);
            // Removes every entry with the action's Id, and an unknown Id leaves the copy
            // unchanged.
            updated.RemoveAll(x => x.Id == action.Id);

            return new SearchState(state.SearchTag, state.SearchText, updated, state.NavigationState);
        }

        private void UpdateSettings(SearchState state)
        {
            fallbackSettings.RecentSearches = state.RecentSearches.ToList();
        }

        private SearchState ClearRecentSearches(SearchState state, ClearRecentSearches action)
        {
            return new SearchState(state.SearchTag, state.SearchText, new List<RecentSearchState>(), state.NavigationState);
        }

        private SearchState PruneRecentSearches(SearchState state, PruneRecentSearches action)
        {
            // Keeps the first MaxEntries entries, which are the most recent. A limit at or above
            // the list length keeps them all, and zero empties the list.
            return new SearchState(state.SearchTag, state.SearchText, new List<RecentSearchState>(state.RecentSearches.Take((int)action.MaxEntries)), state.NavigationState);
        }

        private SearchState ClearSearchTerm(SearchState state)
        {
            return new SearchState(state.SearchTag, string.Empty, state.RecentSearches, state.NavigationState);
        }
    }
}
