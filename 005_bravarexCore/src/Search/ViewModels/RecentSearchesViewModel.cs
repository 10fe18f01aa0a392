/*
 * Keeps a bindable list of recent searches in step with the recent searches held in the Redux
 * store. The constructor subscribes to the store. Each new list rebuilds every entry, keeps those
 * whose tag is in scope, caps them at ten, and patches the observable Searches collection in place
 * with removals, additions and moves. It then raises change notices and the owner's callback. The
 * two commands only dispatch store actions: one clears the list, and one re-records a chosen entry
 * and sets the search configuration from it. Dispose ends the subscription and swaps in empty
 * collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;

using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

using meldaTo;
using CyreTro.Net.Core;
using CyreTro.Os.App;

using Redux;

using Core.Common.Support;

using bravarex.Core.Search.Store;

namespace bravarex.Core.Search.ViewModels
{

    public class RecentSearchesViewModel: MvxNotifyPropertyChanged, IRecentSearchesViewModel
    {
        internal const string kRecentSearchTypeStatKey = "RecentSearchType";
        internal const string kRecentSearchActionStatKey = "RecentSearchAction";
        private const string kRecentSearchActionClear = "Clear";

        private ISearchViewModel parentViewModel;

        private ILocalisedTextProvider textProvider;

        private Action onChangedCallback;

        /// <summary>
        /// Cap applied after the scope filter, so up to ten in-scope entries show even when the
        /// store holds more.
        /// </summary>
        private const int kMaxSearchResults = 10;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public IMvxCommand RemoveSearchesCommand { get; }
        public IMvxCommand SelectSearchCommand { get; }

        public bool HasSearches { get { return Searches.Count > 0; } }

        public ObservableCollection<IRecentSearchViewModel> Searches { get; private set; } = new ObservableCollection<IRecentSearchViewModel>();
        private IEqualityComparer<RecentSearchViewModel> recentSearchEqualityComparer = new RecentSearchEqualityComparer();

        /// <summary>
        /// Queried again through RaiseCanExecuteChanged after each update that changes the list, so
        /// clearing is disabled while nothing is shown.
        /// </summary>
        private bool CanPerformRemoveSearchesCommand()
        {
            return HasSearches;
        }

        private void PerformRemoveSearchesCommand()
        {
            var store = Mvx.IoCProvider.Resolve<IStore<AppState>>();
            store.Dispatch(new ClearRecentSearches());
        }

        private void PerformSelectSearchCommand(IRecentSearchViewModel searchVM)
        {
            // Null or any other implementation is ignored, because the store actions need the
            // concrete entry's tag, item type, ID and image.
            if (!(searchVM is RecentSearchViewModel recentSearchVM))
            {
                return;
            }

            var store = Mvx.IoCProvider.Resolve<IStore<AppState>>();
            // The entry is recorded again before the search configuration is set, so both store
            // updates come from the same fields.
            store.Dispatch(new RecordRecentSearch(recentSearchVM.Tag, recentSearchVM.ItemType, recentSearchVM.ItemID, recentSearchVM.TitleText, recentSearchVM.ImageURI));

            ITag tag;
            // In a search across several sources, an entry stored under the top audio tag is
            // configured by its item type instead. A single-source search always uses the entry's
            // own tag.
            if (!parentViewModel.IsSingleSourceSearch)
            {
                if (recentSearchVM.Tag.Id == TagManager.Audio.Top.Id)
                {
                    tag = recentSearchVM.ItemType;
                }
                else
                {
                    tag = recentSearchVM.Tag;
                }
            }
            else
            {
                tag = recentSearchVM.Tag;
            }

            store.Dispatch(new SetSearchConfiguration(tag, recentSearchVM.TitleText));
        }

        public RecentSearchesViewModel(IEnumerable<ITag> searchScope, ISearchViewModel parentViewModel, Action onChangedCallback, ILocalisedTextProvider textProvider = null)
        {
            // Only tag IDs are kept, so scope checks in UpdateRecentSearches compare each entry's
            // Tag.Id against this set.
            SearchScope = new HashSet<uint>(searchScope.Select(t => t.Id));

            RemoveSearchesCommand = new MvxCommand(PerformRemoveSearchesCommand, CanPerformRemoveSearchesCommand);
            SelectSearchCommand = new MvxCommand<IRecentSearchViewModel>(PerformSelectSearchCommand);

            // The text provider is optional and falls back to the IoC container when the caller
            // passes none.
            if (textProvider == null)
            {
                textProvider = Mvx.IoCProvider.Resolve<ILocalisedTextProvider>();
            }

            this.textProvider = textProvider;
            this.parentViewModel = parentViewModel;

            // This fires only when the recent searches value changes, not on every other state
            // update. The store sends its current state at once, before the callback is set, so the
            // parent that is still building this view model is not called back into.
            RecentSearchesSubscription = Mvx.IoCProvider.Resolve<IStore<AppState>>()
                .DistinctUntilChanged(state => state.Search.RecentSearches)
                .Subscribe(OnRecentSearchesSubscriptionChanged);

            this.onChangedCallback = onChangedCallback;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Called with false it does nothing. With true it ends the subscription before
            // dropping the lists, so no later state can refill them.
            if (disposing)
            {
                ReleaseSubscriptions();
                ReleaseSearches();
            }
        }

        private static ITagManager TagManager { get; } = new TagManager();

        private void ReleaseSearches()
        {
            AllSearches = new List<RecentSearchViewModel>();
            Searches = new ObservableCollection<IRecentSearchViewModel>();
        }

        private void ReleaseSubscriptions()
        {
            // The null check and reset make a second Dispose call do nothing.
            RecentSearchesSubscription?.Dispose();
            RecentSearchesSubscription = null;
        }
        private List<RecentSearchViewModel> AllSearches { get; set; }

        private IDisposable RecentSearchesSubscription { get; set; } 

        private HashSet<uint> SearchScope { get; }

        private void OnRecentSearchesSubscriptionChanged(AppState appState)
        {
            try
            {
                // Fresh view models are built for every stored entry on each change. Matching them
                // against Searches therefore relies on the title-and-tag comparer, not on object
                // identity.
                AllSearches = appState.Search.RecentSearches.Select(rs => new RecentSearchViewModel(rs, textProvider)).ToList();

                if (UpdateRecentSearches())
                {

                    //You raise the PropertyChanged event within a data object's property setter to notify the binding target that the source property has changed its value. 

                    RaisePropertyChanged(nameof(Searches));
                    RaisePropertyChanged(nameof(HasSearches));

                    RemoveSearchesCommand?.RaiseCanExecuteChanged();

                    onChangedCallback?.Invoke();
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged with its message and not rethrown out of the
                // subscription handler.
                Mvx.IoCProvider.Resolve<ILog>().With("RecentSearchesView", nameof(OnRecentSearchesSubscriptionChanged)).Write("subscribe error " + ex.Message);
            }
        }

        private bool UpdateRecentSearches()
        {
            // Store order is kept. For example, 15 stored entries of which 12 are in scope give
            // the first 10 of those 12.
            var target = AllSearches.Where(rs => SearchScope.Contains(rs.Tag.Id)).Take(kMaxSearchResults).ToList();
            // The cast holds because only RecentSearchViewModel items are ever added to Searches.
            var detector = new CollectionChangeDetector<RecentSearchViewModel>(Searches.Cast<RecentSearchViewModel>(), target, recentSearchEqualityComparer);

            // When nothing was inserted, removed or reordered, the method returns false, and the
            // caller raises no notices and skips the callback.
            var changesMade = detector.ItemsInsertedOrSubtracted || detector.Reordering.Any();

            if (changesMade)
            {
                // Removals run before additions, then the list is put into stored order.
                foreach (var subtraction in detector.Subtractions)
                {
                    foreach (var recentSearchVM in subtraction.Modified)
                    {
                        Searches.Remove(recentSearchVM);
                    }
                }

                foreach (var insertion in detector.Insertions)
                {
                    foreach (var recentSearchVM in insertion.Modified)
                    {
                        Searches.Add(recentSearchVM);
                    }
                }

                // For each target position, the matching item is searched only after that position
                // and moved into it. Example: [B,A,C] against target [A,B,C] moves A from 1 to 0,
                // and B and C are then already in place.
                for (int i = 0; i < target.Count; i++)
                {
                    for (int j = i + 1; j < Searches.Count; j++)
                    {
                        if (recentSearchEqualityComparer.Equals((RecentSearchViewModel)Searches[j], target[i]))
                        {
                            Searches.Move(j, i);
                            break;
                        }
                    }
                }
            }

            return changesMade;
        }

        /// <summary>
        /// Two entries count as the same search when their title text and tag ID match, whatever
        /// else differs. This lets rebuilt view models match ones already shown.
        /// </summary>
        private class RecentSearchEqualityComparer : IEqualityComparer<RecentSearchViewModel>
        {
            public bool Equals(RecentSearchViewModel x, RecentSearchViewModel y)
            {
                return x.TitleText == y.TitleText && x.Tag.Id == y.Tag.Id;
            }

            public int GetHashCode(RecentSearchViewModel obj)
            {
                return $"{obj.TitleText}{obj.Tag}".GetHashCode();
            }
        }
    }
}
