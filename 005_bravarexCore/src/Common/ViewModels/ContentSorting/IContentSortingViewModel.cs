/*
 * Exposes sorting choices as a read-only list, plus one MvvmCross command whose parameter is the
 * option item taken from that list.
 */
using System.Collections.Generic;
using MvvmCross.Commands;

namespace bravarex.Core.Common.ViewModels.ContentSorting
{
    public interface IContentSortingViewModel : IBravarexViewModel
    {
        IReadOnlyList<IContentSortingOptionViewModel> SortingOptions { get; }

        IMvxCommand<IContentSortingOptionViewModel> CommandSetNewSortingOption { get; }
    }
}
