/*
 * Read-only sorting state: an item-count cap with a flag for exceeding it, the current option, and
 * the available options as tags.
 */
using bravarex.Core.Common.ViewModels.ContentSorting;
using CyreTro.Os.App;
using System.Collections.Generic;

namespace bravarex.Core.Common.Snapshots.DataControllers
{
    public interface ISortingDataController
    {
        int MaxItemCountForSorting { get; }
        bool ItemCountExceedsSortingLimit { get; }

        EContentSortingOption CurrentSortOption { get; }

        IReadOnlyList<ITag> AvailableSortingOptions { get; }
    }
}
