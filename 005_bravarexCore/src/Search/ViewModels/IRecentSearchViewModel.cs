/*
 * Describes one displayed recent search: title, subtitle and image, the item's type tag and ID,
 * and a removal command.
 */
using MvvmCross.Commands;
using CyreTro.Os.App;

namespace bravarex.Core.Search.ViewModels
{
    public interface IRecentSearchViewModel
    {
        IMvxCommand RemoveSearchCommand { get; }

        public ITag Tag { get; }

        ITag ItemType { get; }
        string ItemID { get; }

        string TitleText { get; }
        string SubtitleText { get; }
        string ImageURI { get; }
    }
}
