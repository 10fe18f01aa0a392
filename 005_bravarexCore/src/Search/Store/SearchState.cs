/*
 * An immutable snapshot of search state: the chosen tag and text, the recent-search list and the
 * search component's navigation state. The getters are read-only, but the list can still be
 * changed through IList, so reducers copy it before making changes.
 */
using Newtonsoft.Json;
using CyreTro.Os.App;
using System.Collections.Generic;

namespace bravarex.Core.Search.Store
{
    public class SearchState
    {
        public SearchState()
        {
            this.SearchTag = null;
            this.SearchText = string.Empty;
            this.RecentSearches = new List<RecentSearchState>();
            this.NavigationState = bravarex.Core.Navigation.Store.ComponentNavigationState.Empty;
        }

        /// <summary>
        /// Newtonsoft.Json uses this constructor when deserializing and matches its parameter names
        /// to the JSON properties.
        /// </summary>
        [JsonConstructor]
        public SearchState(ITag searchTag, string searchText, IList<RecentSearchState> recentSearches, bravarex.Core.Navigation.Store.ComponentNavigationState navigationState)
        {
            this.SearchTag = searchTag;
            this.SearchText = searchText;
            this.RecentSearches = recentSearches;
            this.NavigationState = navigationState;
        }

        public ITag SearchTag { get; }
        
        public string SearchText { get; }

        public IList<RecentSearchState> RecentSearches { get; }

        public bravarex.Core.Navigation.Store.ComponentNavigationState NavigationState { get; }
    }
}
