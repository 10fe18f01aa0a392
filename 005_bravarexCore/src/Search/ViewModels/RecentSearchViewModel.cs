/*
 * Wraps a recent-search state as a display row: title, subtitle, image and a remove command, each
 * read from the wrapped state on every access rather than cached. Tag and item type are looked up
 * through one static tag manager shared by every instance. The subtitle is the item type's name
 * passed through Utils.CapitailseFirstLetter, replaced by localised text for tags with a known
 * key. The image falls back to a resource placeholder chosen by tag. The companion comparer lets
 * collections drop rows that repeat a tag and title.
 */
using System;
using System.Collections.Generic;
using bravarex.Core.Search.Store;
using bravarex.Core.Search.ViewModels.Helpers;
using MvvmCross;
using MvvmCross.Commands;
using CyreTro.Os.App;
using Redux;

namespace bravarex.Core.Search.ViewModels
{
    public class RecentSearchViewModel : IRecentSearchViewModel
    {
        private ILocalisedTextProvider textProvider;

        public IMvxCommand RemoveSearchCommand { get; }

        public ITag Tag
        {
            get
            {
                return TagManager[Search.TagId];
            }
        }

        public ITag ItemType
        {
            get
            {
                return TagManager[this.Search.ItemTypeTagId];
            }
        }

        public string ItemID
        {
            get
            {
                return this.Search.ItemID;
            }
        }

        public string TitleText
        {
            get
            {
                return this.Search.SearchText;
            }
        }

        public string SubtitleText
        {
            get
            {
                // The type-name text is always computed, because it is both the result for
                // unmapped tags and the second argument to the localised lookup.
                string subtitleText = Utils.CapitailseFirstLetter(ItemType.Name);

                // Only tags present in SearchLocalisationHelper.TagIDToLocalisationKeyDictionary
                // are localised. Any other tag keeps the type-name text unchanged.
                if (SearchLocalisationHelper.TagIDToLocalisationKeyDictionary.ContainsKey(Tag.Id))
                {
                    subtitleText = this.textProvider.Text(SearchLocalisationHelper.TagIDToLocalisationKeyDictionary[Tag.Id], subtitleText);
                }

                return subtitleText;
            }
        }

        public string ImageURI
        {
            get
            {
                // A stored URI wins whenever it is non-empty. Only null or "" falls through to a
                // placeholder.
                if (!string.IsNullOrEmpty(this.Search.ImageURI))
                {
                    return this.Search.ImageURI;
                }

                // Artist and composer tags get the artist placeholder; every other tag gets the
                // artwork one. For example, a composer search with no stored image yields
                // "res:ArtistImage.Default".
                bool isArtist = Tag.Id == TagManager.Audio.Artist.Id || Tag.Id == TagManager.Audio.Composer.Id;
                return isArtist ? "res:ArtistImage.Default" : "res:Artwork.Default";
            }
        }

        private void PerformRemoveSearchCommand()
        {
            Mvx.IoCProvider.Resolve<IStore<AppState>>().Dispatch(new RemoveRecentSearch(SearchId));
        }

        public RecentSearchViewModel(RecentSearchState search, ILocalisedTextProvider textProvider = null)
        {
            // A null search fails here, so the property getters, which all read Search, can rely
            // on it being set.
            if (search == null)
            {
                throw new ArgumentNullException(nameof(search));
            }

            RemoveSearchCommand = new MvxCommand(PerformRemoveSearchCommand);

            Search = search;

            // Without an explicit provider, one must be registered in the IoC container when the
            // view model is built.
            this.textProvider = textProvider ?? Mvx.IoCProvider.Resolve<ILocalisedTextProvider>();
        }

        public Guid SearchId
        {
            get
            {
                return Search.Id;
            }
        }
        RecentSearchState Search { get; }

        /// <summary>
        /// Initialised once per type and shared by all instances, so every Tag and ItemType lookup
        /// goes through the same manager.
        /// </summary>
        private static ITagManager TagManager { get; } = new TagManager();
    }

    /// <summary>
    /// Equality and hash are both by tag and case-insensitive title.
    /// </summary>
    public class RecentSearchViewModelComparitor : EqualityComparer<RecentSearchViewModel>
    {
        public override bool Equals(RecentSearchViewModel x, RecentSearchViewModel y)
        {
            // Null operands compare equal to each other: both tag ids are null and string.Compare
            // treats two null titles as equal. A null row against a non-null row with a tag is
            // unequal.
            return x?.Tag?.Id == y?.Tag?.Id
                && string.Compare(x?.TitleText, y?.TitleText, StringComparison.CurrentCultureIgnoreCase) == 0;
        }

        /// <summary>
        /// Unlike Equals, hashing rejects null with ArgumentNullException. A missing tag or title
        /// contributes 0, and titles are hashed with the same culture-insensitive-case comparer
        /// Equals uses, so equal rows hash alike.
        /// </summary>
        public override int GetHashCode(RecentSearchViewModel obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
            object tagId = obj.Tag?.Id;
            string title = obj.TitleText;
            int tagHash = tagId?.GetHashCode() ?? 0;
            int titleHash = title == null ? 0 : StringComparer.CurrentCultureIgnoreCase.GetHashCode(title);
            // Overflow wraps instead of throwing. For example, a tag hash of 2 and a title hash of
            // 5 give 2*31+5 = 67.
            return unchecked(tagHash * 31 + titleHash);
        }
    }
}
