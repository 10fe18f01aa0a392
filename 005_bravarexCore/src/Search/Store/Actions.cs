/*
 * The Redux actions that the search reducer handles: setting the current search tag and text,
 * recording a search at the head of the recent list, clearing that list, and trimming it to a
 * maximum length. Each action only carries data, and the reducer does all the work.
 */
using CyreTro.Os.App;

namespace bravarex.Core.Search.Store
{
    internal class SetSearchConfiguration : Redux.IAction
    {
        public SetSearchConfiguration(ITag searchTag, string searchText)
        {
            this.SearchTag = searchTag;
            this.SearchText = searchText;
        }

        public ITag SearchTag { get; }

        public string SearchText { get; }
    }

    internal class RecordRecentSearch : Redux.IAction
    {
        public string SearchText { get; }

        public uint TagId { get; }

        public string ImageURI { get; }

        public uint ItemType { get; }

        public string ItemID { get; }

        /// <summary>
        /// Only the Ids of the two tags are kept, so both tags must be non-null when the action is
        /// built, or reading Id throws.
        /// </summary>
        public RecordRecentSearch(ITag searchTag, ITag itemType, string itemID, string searchText, string imageURI)
        {
            SearchText = searchText;
            TagId = searchTag.Id;
            ImageURI = imageURI;
            ItemType = itemType.Id;
            ItemID = itemID;
        }
    }

    internal class ClearRecentSearches : Redux.IAction
    {

    }

    internal class PruneRecentSearches : Redux.IAction
    {
        public PruneRecentSearches(uint maxEntries)
        {
            MaxEntries = maxEntries;
        }

        public uint MaxEntries { get; private set; }
    }
}
