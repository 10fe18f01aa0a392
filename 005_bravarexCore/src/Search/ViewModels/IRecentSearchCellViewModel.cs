/*
 * Describes one recent-search cell for binding: its ID, text, tag, availability and delete
 * command.
 */
using System;
using MvvmCross.Commands;
using CyreTro.Os.App;

namespace bravarex.Core.Search.ViewModels
{
    public interface IRecentSearchCellViewModel
    {
        Guid Id { get; }

        string SearchText { get; }

        ITag Tag { get; }

        bool Available { get; }

        IMvxCommand CommandDelete { get; }
    }
}
