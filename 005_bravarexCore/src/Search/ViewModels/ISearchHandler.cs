/*
 * Defines a disposable search strategy. From a set of scope tags it derives the media filters, a
 * default search tag and whether a given tag is valid. It reports which view state to show once a
 * search term exists, and it is told when results or search activation change.
 */
using System;
using System.Collections.Generic;

using CyreTro.Os.App;

namespace bravarex.Core.Search.ViewModels
{
    internal interface ISearchHandler : IDisposable
    {
        IReadOnlyList<ITag> GetMediaFilters(IEnumerable<ITag> scopeTags);

        bool IsSearchTagValid(IEnumerable<ITag> scopeTags, ITag searchTag);

        ITag GetDefaultSearchTag(IEnumerable<ITag> scopeTags);

        // A definitive determination of whether there are any search
        // results, or not.
        SearchViewModel.ESearchVMState GetViewModelStateForWhenSearchTermPresent();

        void OnSearchResultsChanged(IReadOnlyList<ISearchSectionMatchesViewModel> resultSections);

        void OnSearchActivatedChanged(bool isActive);
    }
}
