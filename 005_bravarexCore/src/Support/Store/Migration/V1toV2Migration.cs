/*
 * Converts a version-1 app state into version 2. Most parts are copied across, but each component
 * that now carries its own navigation gets an empty ComponentNavigationState. Browse is the
 * exception: it rebuilds its navigation from the old router path and action cache. Pins, selected
 * room, account and NCSI pass through unchanged, and a fresh DeviceUpdateState is added. Migrate
 * expects an AppStateV1; any other input makes the cast null, and the first member access throws.
 */
using System;
using System.Collections.Generic;
using bravarex.Core.Account.Store;
using bravarex.Core.Browse.Store;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.House.Store;
using bravarex.Core.Navigation.Store;
using bravarex.Core.Onboarding.Store;
using bravarex.Core.Pins.Store;
using bravarex.Core.Queue.Store;
using bravarex.Core.Search.Store;
using bravarex.Core.SelectedRoom.Store;
using bravarex.Core.Settings.Store;
using Core.Common.Configuration.DeviceUpdates.Store;
using bravarex.Core.Ncsi.Store;

namespace bravarex.Core.Support.Store.Migration
{
    class V1toV2Migration : IMigration
    {
        public uint VersionIn => 1;
        public uint VersionOut => 2;

        public IAppState Migrate(IAppState stateIn)
        {
            var v1State = stateIn as AppStateV1;
            // Argument order must match AppStateV2's constructor. Each Build helper takes only the
            // part it rebuilds, except Browse, which needs the whole V1 state to reach the
            // navigation router.
            return new AppStateV2(
                BuildNewHouseState(v1State.House),
                v1State.Pins,
                v1State.SelectedRoom,
                BuildNewBrowseState(v1State),
                BuildNewSearchState(v1State.Search),
                BuildNewQueueState(v1State.Queue),
                BuildNewSettingsState(v1State.Settings),
                BuildNewNavigationState(v1State.Navigation),
                v1State.Account,
                BuildNewOnboardingState(v1State.Onboarding),
                v1State.NCSI,
                new DeviceUpdateState()
            );
        }

        /// <summary>
        /// Copies every house field and resets only its navigation to empty.
        /// </summary>
        private HouseState BuildNewHouseState(HouseState oldHouseState)
        {
            return new HouseState
            (
                oldHouseState.RoomCache,
                oldHouseState.RoomsAvailable,
                oldHouseState.RoomsUnavailable,
                oldHouseState.CurrentRoom,
                oldHouseState.IsSearchingForRooms,
                ComponentNavigationState.Empty,
                oldHouseState.Listeners
            );
        }

        /// <summary>
        /// Same pattern for search: recent searches and the current query are kept, and navigation
        /// starts empty.
        /// </summary>
        private SearchState BuildNewSearchState(SearchState oldSearchState)
        {
            return new SearchState
            (
                oldSearchState.SearchTag,
                oldSearchState.SearchText,
                oldSearchState.RecentSearches,
                ComponentNavigationState.Empty
            );
        }

        /// <summary>
        /// Onboarding keeps its finished flag and current step, and navigation starts empty.
        /// </summary>
        private OnboardingState BuildNewOnboardingState(OnboardingState oldOnboardingState)
        {
            return new OnboardingState
            (
                oldOnboardingState.HasFinished,
                oldOnboardingState.CurrentStep,
                ComponentNavigationState.Empty
            );
        }

        /// <summary>
        /// All settings carry over except two. The fourth argument is set to false, and the final
        /// argument is fixed at 4001u with no reference to the old state.
        /// </summary>
        private SettingsState BuildNewSettingsState(SettingsState oldSettingsState)
        {
            return new SettingsState
            (
                oldSettingsState.RootOnReselect,
                oldSettingsState.SendCrashReports,
                oldSettingsState.SendAnalytics,
                false,
                oldSettingsState.PhysicalVolumeButtonsControlDSMVolume,
                oldSettingsState.AutoLockPreference,
                oldSettingsState.UpnpLayoutPreference,
                oldSettingsState.DefaultPlayModePreference,
                oldSettingsState.AppAppearancePreference,
                oldSettingsState.Subnets,
                oldSettingsState.PreferredSubnet,
                oldSettingsState.CurrentSubnet,
                oldSettingsState.AppUpdate,
                oldSettingsState.CurrentIP,
                oldSettingsState.TorneLio,
                oldSettingsState.Newsfeed,
                oldSettingsState.About,
                ComponentNavigationState.Empty,
                4001u
            );
        }

        /// <summary>
        /// Queue flags are copied and navigation starts empty.
        /// </summary>
        private QueueState BuildNewQueueState(QueueState oldQueueState)
        {
            return new QueueState
            (
                oldQueueState.Available,
                oldQueueState.EditMode,
                oldQueueState.Shuffle,
                oldQueueState.Repeat,
                ComponentNavigationState.Empty
            );
        }

        /// <summary>
        /// Browse keeps its old navigation path and only the cached actions that path refers to.
        /// With RouterState["Browse"] = "a/b/c" and ActionCache holding a and c, the result has
        /// path "a/b/c" and a cache of a and c; b is skipped. A path that names the same id twice
        /// makes Add throw on the repeat. Without a Browse route, the path is an empty string and
        /// the cache is empty.
        /// </summary>
        private BrowseState BuildNewBrowseState(AppStateV1 v1State)
        {
            var navigationState = string.Empty;
            var navigationCache = new Dictionary<string, NavigationAction>();
            if (v1State.Navigation.RouterState.ContainsKey("Browse"))
            {
                navigationState = v1State.Navigation.RouterState["Browse"];
                var ids = navigationState.Split('/');
                foreach (var id in ids)
                {
                    if (v1State.Navigation.ActionCache.ContainsKey(id))
                    {
                        navigationCache.Add(id, v1State.Navigation.ActionCache[id]);
                    }
                }
            }

            var oldState = v1State.Browse;

            // The ninth argument, a string set, and the layout-mode and sorting dictionaries start
            // empty.
            return new BrowseState(
                oldState.IsSearching,
                oldState.MediaEndpointCache,
                oldState.AvailableMediaEndpoints,
                oldState.UnavailableMediaEndpoints,
                oldState.HiddenMediaEndpoints,
                oldState.ConfiguredMediaEndpoints,
                oldState.StreamingServiceState,
                oldState.RadioPresetsState,
                new HashSet<string>(),
                new ComponentNavigationState(navigationState, navigationCache),
                new Dictionary<string, ELayoutMode>(),
                new Dictionary<string, Common.ViewModels.ContentSorting.EContentSortingOption>()
            );
        }

        /// <summary>
        /// Only the selected tab survives, and all six navigation slots are set to empty.
        /// </summary>
        private NavigationState BuildNewNavigationState(NavigationStateV1 oldNavigationState)
        {
            return new NavigationState(
                    oldNavigationState.SelectedTab,
                    ComponentNavigationState.Empty,
                    ComponentNavigationState.Empty,
                    ComponentNavigationState.Empty,
                    ComponentNavigationState.Empty,
                    ComponentNavigationState.Empty,
                    ComponentNavigationState.Empty
                );
        }
    }
}
