/*
 * One recent-search entry, as kept in search state and stored in settings: the text, the tag it
 * was searched under, the item it led to and that item's image.
 */
namespace bravarex.Core.Search.Store
{
    using CyreTro.Os.App;
    using System;

    public class RecentSearchState
    {
        public RecentSearchState(Guid id, string searchText, uint tagId, uint itemTypeTagId, string itemID, bool available, string imageURI)
        {
            Id = id;
            SearchText = searchText;
            TagId = tagId;
            Available = available;
            ImageURI = imageURI;
            ItemTypeTagId = itemTypeTagId;
            ItemID = itemID;
        }

        public Guid Id { get; private set; }

        public string SearchText { get; private set; }

        public uint TagId { get; private set; }

        public uint ItemTypeTagId { get; private set; }
        public string ItemID { get; private set; }

        /// <summary>
        /// Available and ImageURI are the only settable members, and the rest are fixed once the
        /// entry is built.
        /// </summary>
        public bool Available { get; set; }

        public string ImageURI { get; set; }
    }
}
