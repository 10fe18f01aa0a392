/*
 * Declares persisted search settings: a mutable recent-searches list plus conversion to a fallback
 * SearchState.
 */
using System.Collections.Generic;
using bravarex.Core.Settings.Application;

namespace bravarex.Core.Search.Store
{
    public interface ISearchSettings : IFallbackSettings<SearchState>
    {
        List<RecentSearchState> RecentSearches { get; set; }
    }
}
