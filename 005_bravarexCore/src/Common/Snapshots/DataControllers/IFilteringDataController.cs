/*
 * The active filter term and its setter, an item-count cap with a flag for exceeding it, and a
 * flag for when filtering left no items.
 */
using bravarex.Core.Common.ViewModels.ContentSorting;
using CyreTro.Os.App;

namespace bravarex.Core.Common.Snapshots.DataControllers
{
    public interface IFilteringDataController
    {
        string CurrentFilterTerm { get; }

        int MaxItemCountForFiltering { get; }

        bool FilteredOutAllItems { get; }

        bool ItemCountExceedsFilteringLimit { get; }

        void SetNewFilterTerm(string filterTerm);
    }
}
