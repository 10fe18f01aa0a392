/*
 * Persists the recent-search list under one settings key and builds the starting SearchState from
 * it, with no tag, empty text and empty navigation.
 */
namespace bravarex.Core.Search.Store
{
    using bravarex.Core.Settings.Application;
    using evtaFen;
    using System.Collections.Generic;

    internal class SearchSettings : ISearchSettings, IFallbackSettings<SearchState>
    {
        private const string kRecentSearches = "RecentSearches";
        
        private readonly ISettings settings;

        public SearchSettings(ISettings settings)
        {
            this.settings = settings;
        }

        public List<RecentSearchState> RecentSearches
        {
            get
            {
                // When nothing is stored yet, each read returns a new empty list.
                return this.settings.GetValueOrDefault(kRecentSearches, new List<RecentSearchState>());
            }
            set
            {
                // The whole list is stored at once and replaces any earlier value.
                this.settings.AddOrUpdateValue(kRecentSearches, value);
            }
        }

        public SearchState ToState()
        {
            return new SearchState(null, string.Empty, this.RecentSearches, bravarex.Core.Navigation.Store.ComponentNavigationState.Empty);
        }
    }
}
