/*
 * Main view model that owns four tab view models keyed by name and mirrors parts of the app state
 * store into local fields and bindable properties. The constructor registers this instance as the
 * IMainViewModel singleton, builds the tabs, then subscribes to the store for the reselect
 * setting, the selected tab, the appearance preference and the More badge inputs. Tab changes
 * arrive through CommandChangeTab or the SelectedTab setter and are passed to the navigation
 * service. Dispose ends the store subscriptions before disposing and clearing the tab view models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MvvmCross;
using MvvmCross.Commands;
using meldaTo;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.House.ViewModels;
using bravarex.Core.NowPlaying.ViewModels;
using bravarex.Core.Queue.ViewModels;
using bravarex.Core.Settings;
using bravarex.Core.Settings.ViewModels;

namespace bravarex.Core.ViewModels
{
    /// <summary>
    /// A dummy view model that contains no specific behaviour.
    /// </summary>
    public class DummyViewModel : BravarexViewModelBase<BravarexViewModelParams>
    {
        /// <summary>
        /// Left empty, so initialization adds nothing beyond what the base class does.
        /// </summary>
        public override void OnInitialized()
        {
        }
    }

    public sealed class BravarexViewModel : BravarexViewModelBase<BravarexViewModelParams>, IMainViewModel
    {
        /// <summary>
        /// Holds the keys "Rooms", "Browse", "Queue" and "More" once CreateTabs succeeds; the keys
        /// are compared case-sensitively.
        /// </summary>
        private readonly Dictionary<string, IBravarexViewModel> tabs;
        private string previousTab;
        private string selectedTab;
        private bool shouldNavRoot;
        private int moreBadgeCount;
        private CompositeDisposable storeSubscription;
        private EAppAppearancePreference appAppearancePreference;

        public BravarexViewModel()
        {
            Prepare(new DefaultViewModelParams(string.Empty, string.Empty));

            Mvx.IoCProvider.RegisterSingleton<IMainViewModel>(this);

            CommandChangeTab = new MvxCommand<int>((id) => {
                DoChangeTab(id);
            });

            tabs = new Dictionary<string, IBravarexViewModel>();
            CreateTabs();

            selectedTab = string.Empty;
            previousTab = "No-Tab";

            storeSubscription = new CompositeDisposable();
            // DistinctUntilChanged over an anonymous type compares by value, so a callback runs
            // only when RootOnReselect actually changes.
            storeSubscription.Add(store
                .DistinctUntilChanged(state => new { state.Settings.RootOnReselect })
                .Subscribe(state =>
                {
                    shouldNavRoot = state.Settings.RootOnReselect;
                }));

            // Throttle recomputes the badge only once the three inputs have been quiet for one
            // second, and the callback runs on the scheduler's timer thread.
            storeSubscription.Add(store
                .DistinctUntilChanged(state => new { state.Settings.Newsfeed, state.Settings.AppUpdate, state.DeviceUpdates })
                .Throttle(TimeSpan.FromSeconds(1))
                .Subscribe(state =>
                {
                    this.UpdateMoreBadge(state);
                }));

            // Writes the field directly instead of using the setter, so store-driven tab changes
            // neither navigate nor raise a property change, but the next user selection is
            // compared against this tab.
            storeSubscription.Add(store
                .Select(state => state.Navigation.SelectedTab)
                .DistinctUntilChanged()
                .Subscribe(tab =>
                {
                    if (tab != null)
                    {
                        selectedTab = tab;
                    }
                }));

            storeSubscription.Add(store
                .Select(state => state.Settings.AppAppearancePreference)
                .DistinctUntilChanged()
                .Subscribe(pref =>
                {
                    this.AppAppearancePreference = pref;
                }));
            
            CommandShowNowPlayingFullscreen = new MvxCommand(() => {
                NavigationService.NavigateInto("NowPlaying", "root");
            });
        }
        
        public EAppAppearancePreference AppAppearancePreference
        {
            get => appAppearancePreference;
            private set => SetProperty(ref appAppearancePreference, value);
        }
        
        public int MoreBadgeCount
        {
            get => moreBadgeCount;
            set => SetProperty(ref moreBadgeCount, value);
        }

        public bool HasTabWithKey(string tabKey) {
            return tabs.ContainsKey(tabKey);
        }

        public IEnumerable<string> Tabs => tabs.Keys;

        /// <summary>
        /// Returns the latest RootOnReselect value from the store and raises no change
        /// notification.
        /// </summary>
        public bool CanNavigateRoot => shouldNavRoot;

        public IMvxCommand<int> CommandChangeTab { get; }

        public IMvxCommand CommandShowNowPlayingFullscreen { get; }

        public string SelectedTab
        {
            get => this.selectedTab;
            set
            {
                // Captured before SetProperty because ChangeTab detects a reselect by comparing
                // previous and current keys.
                this.previousTab = this.selectedTab;
                SetProperty(ref this.selectedTab, value);
                // Runs even when SetProperty sees no change, which is exactly the reselect case
                // ChangeTab needs.
                ChangeTab();
            }
        }

        public override void OnInitialized()
        {
        }

        /// <summary>
        /// If any construction fails, the error is logged and rethrown, so the constructor fails;
        /// tabs already added stay in the dictionary.
        /// </summary>
        private void CreateTabs()
        {
            try
            {
                var roomsVm = new HouseViewModel();
                roomsVm.Prepare(new DefaultViewModelParams("Rooms", string.Empty));
                tabs.Add("Rooms", roomsVm);
                
                var browseVm = new BrowseViewModel(log, store, textProvider, NavigationService, null);
                browseVm.Prepare(new DefaultViewModelParams("Browse", string.Empty));
                tabs.Add("Browse", browseVm);
                
                var queueVm = new QueueViewModel();
                queueVm.Prepare(new DefaultViewModelParams("Queue", string.Empty));
                tabs.Add("Queue", queueVm);
                
                var moreVm = new SettingsViewModel(null);
                moreVm.Prepare(new DefaultViewModelParams("More", string.Empty));
                tabs.Add("More", moreVm);
                
                RaisePropertyChanged(() => this.Tabs);
            }
            catch (Exception e)
            {
                Mvx.IoCProvider.Resolve<ILog>().With(nameof(BravarexViewModel), "CreateTabs").Write("Failed to construct an initial view model.", e);
                throw;
            }
        }

        private void ChangeTab()
        {
            // Example: with Browse selected and RootOnReselect on, selecting Browse again calls
            // NavigateRoot("Browse"); with the setting off it calls ChangeAppTab("Browse").
            if (shouldNavRoot == true && previousTab == this.SelectedTab) {
                NavigationService.NavigateRoot(this.SelectedTab);
            } else {
                NavigationService.ChangeAppTab(this.SelectedTab);
            }
        }

        private void DoChangeTab(int tabId) {
            var key = GetKeyForTab(tabId);
            this.SelectedTab = key;
        }

        /// <summary>
        /// Any index outside 0 to 3, such as -1 or 4, falls back to "Rooms".
        /// </summary>
        private string GetKeyForTab(int tabId) {
            return tabId switch
            {
                0 => "Rooms",
                1 => "Browse",
                2 => "Queue",
                3 => "More",
                _ => "Rooms"
            };
        }

        /// <summary>
        /// Returns null for unknown keys instead of throwing.
        /// </summary>
        public IBravarexViewModel? ViewModelForTab(string tabKey) {
            if (tabs.ContainsKey(tabKey)) {
                return tabs[tabKey];
            }
            return null;
        }

        public INowPlayingViewModel? NowPlayingViewModel
        {
            get
            {
                // Builds a fresh, separately prepared instance with the "root" parameter on every
                // read; these instances are not kept in tabs and are not disposed here.
                var nowPlayingVm = new NowPlayingViewModel();
                var vmParams = new DefaultViewModelParams("NowPlaying", "root");
                nowPlayingVm.Prepare(vmParams);
                return nowPlayingVm;
            }
        }

        public IRoomsViewModel? HouseViewModel
        {
            get
            {
                var roomsVm = new HouseViewModel();
                var vmParams = new DefaultViewModelParams("Rooms", "root");
                roomsVm.Prepare(vmParams);
                return roomsVm;
            }
        }

        /// <summary>
        /// Example: two devices needing an update or recovery, an available app update, and
        /// articles with ids 5, 6 and 7 after campaign 5 give 2 + 1 + 2 = 5.
        /// </summary>
        private void UpdateMoreBadge(AppState state)
        {
            try
            {
                var count = 0;

                foreach (var device in state.DeviceUpdates.Devices.Values)
                {
                    if (device.IsUpdateAvailable() || device.NeedsRecovery())
                    {
                        count++;
                    }
                }

                if (state.Settings.AppUpdate.Available)
                {
                    count++;
                }

                var currentCampaign = state.Settings.Newsfeed.LastAcknowledgedCampaign;
                // Only articles whose Id is greater than the last acknowledged campaign count as
                // unseen.
                var unseenCount = state.Settings.Newsfeed.NewsArticles.Count(article => article.Id > currentCampaign);
                count += unseenCount;

                MoreBadgeCount = count;
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so MoreBadgeCount keeps its previous value.
                log.With(nameof(BravarexViewModel), nameof(UpdateMoreBadge)).Write("Store subscription failed.", e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Ends the store callbacks before the tab view models are disposed; setting the
                // field to null makes a repeated Dispose skip this step.
                storeSubscription?.Dispose();
                storeSubscription = null;

                foreach (var vm in tabs.Values)
                {
                    vm.Dispose();
                }
                // Clearing the dictionary keeps a second Dispose from disposing the same tabs
                // again.
                tabs.Clear();
            }

            base.Dispose(disposing);
        }
    }
}
