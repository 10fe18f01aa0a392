/*
 * Turns one recent-search state snapshot into a list-cell view model, resolving its tag through
 * the given tag manager. Only Available raises change notification; Id, SearchText and Tag stay
 * fixed after construction.
 */
using System;
using bravarex.Core.Search.Store;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using CyreTro.Os.App;
using Redux;

namespace bravarex.Core.Search.ViewModels
{
    public class RecentSearchCellViewModel : MvxViewModel, IRecentSearchCellViewModel
    {
        private bool available;

        public RecentSearchCellViewModel(RecentSearchState state, ITagManager tagManager)
        {
            Id = state.Id;
            SearchText = state.SearchText;
            Tag = tagManager[state.TagId];
            available = state.Available;

            // The store is resolved only when the command runs, so constructing a cell does not
            // need the IoC container. Deleting dispatches a removal for this cell's Id and leaves
            // the cell itself unchanged.
            CommandDelete = new MvxCommand(() =>
            {
                Mvx.IoCProvider.Resolve<IStore<AppState>>().Dispatch(new RemoveRecentSearch(Id));
            });
        }

        public Guid Id { get; private set; }
        public string SearchText { get; private set; }
        public ITag Tag { get; private set; }
        public bool Available
        {
            get => available;

            set => SetProperty(ref available, value);
        }

        public IMvxCommand CommandDelete { get; private set; }
    }
}
