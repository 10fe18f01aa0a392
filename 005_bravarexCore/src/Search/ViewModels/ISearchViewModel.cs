/*
 * Describes the bindable search screen: its ESearchVMState, media filter tags, per-endpoint result
 * sections, recent searches and the chosen search tag. Commands clear or cancel a search, pick a
 * tag, open music-source setup, mark the start and stop of editing, and toggle whether search is
 * active. Single-source searches have their own results snapshot and section view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CyreTro.Os.App;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

using bravarex.Core.Common.Snapshots;
using bravarex.Core.Common.ViewModels;

namespace bravarex.Core.Search.ViewModels
{
    public interface ISearchViewModel : IBravarexViewModel
    {
        SearchViewModel.ESearchVMState State { get; }

        IEnumerable<ITag> MediaFilters { get; }

        ObservableCollection<SearchSectionMatchesViewModel> EndpointSearchResults { get; }

        IRecentSearchesViewModel RecentSearches { get; }

        ITag SearchTag { get; }

        /// <summary>
        /// SearchText and UpdateSearchBarTextHandler are the only settable members here, so this
        /// setter is how typed text reaches the view model.
        /// </summary>
        string SearchText { get; set; }

        bool ShowCancelButton { get; }

        bool IsSingleSourceSearch { get; }

        IMvxCommand CommandClearSearch { get; }

        IMvxCommand CommandCancelSearch { get; }

        /// <summary>
        /// Takes the ITag to select as its command parameter.
        /// </summary>
        IMvxCommand<ITag> SelectSearchTagCommand { get; }

        IMvxCommand CommandOpenAddMusicSources { get; }

        // Called when the visible/focused child view receives focus.
        IMvxCommand CommandOnSearchEditingStarted { get; }

        // Called when the visible/focused child view resigns focus.
        IMvxCommand CommandOnSearchEditingStopped { get; }

        /// <summary>
        /// Takes the new active state as its bool parameter.
        /// </summary>
        IMvxCommand<bool> CommandSetSearchActive { get; }

        // You should assign this
        Action<string> UpdateSearchBarTextHandler { get; set; }

        IVirtualSnapshot<IMediaDatum> SingleSourceResultsSnapshot { get; }

        ISearchSectionMatchesViewModel SingleSourceResultsViewModel { get; }
    }
}
