/*
 * Converts a version-3 app state into version 4 and defines the version-4 snapshot. Pins are
 * replaced by a new PinsState, browse is rebuilt as a BrowseState, and the remaining ten parts
 * pass through as they are. Hidden endpoints start empty and radio presets are reset, while the
 * version-3 blacklist is passed as the ninth BrowseState argument. The result feeds
 * V4toV5Migration.
 */
using System;
using System.Collections.Generic;
using bravarex.Core.Onboarding.Store;
using bravarex.Core.Pins;
using bravarex.Core.SelectedRoom.Store;
using bravarex.Core.Browse.Store;
using bravarex.Core.Browse.RadioPresets.Store;
using bravarex.Core.Account.Store;
using bravarex.Core.Navigation.Store;
using bravarex.Core.Queue.Store;
using bravarex.Core.Search.Store;
using bravarex.Core.Settings.Store;
using bravarex.Core.House.Store;
using bravarex.Core.Ncsi.Store;
using Core.Common.Configuration.DeviceUpdates.Store;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Common.ViewModels.ContentSorting;
using Newtonsoft.Json;

namespace bravarex.Core.Support.Store.Migration
{
    class V3toV4Migration : IMigration
    {
        public uint VersionIn => 3;
        public uint VersionOut => 4;

        public IAppState Migrate(IAppState stateIn)
        {
            // A non-AppStateV3 input makes v3State null, and the next line throws.
            var v3State = stateIn as AppStateV3;

            var newBrowseState = ConstructNewBrowseState(v3State.Browse);

            return new AppStateV4(
                v3State.House,
                new PinsState(),
                v3State.SelectedRoom,
                newBrowseState,
                v3State.Search,
                v3State.Queue,
                v3State.Settings,
                v3State.Navigation,
                v3State.Account,
                v3State.Onboarding,
                v3State.NCSI,
                v3State.DeviceUpdates
                );
        }

        /// <summary>
        /// Version-3 values keep their place, except IsInEditMode and the old radio presets, which
        /// are dropped. Hidden endpoints get an empty array, presets become new
        /// RadioPresetsState(false, null, null), and layout modes and content sorting start as
        /// empty dictionaries.
        /// </summary>
        private BrowseState ConstructNewBrowseState(BrowseStateV3 oldState)
        {
            return new BrowseState(
                oldState.IsSearching,
                oldState.MediaEndpointCache,
                oldState.AvailableMediaEndpoints,
                oldState.UnavailableMediaEndpoints,
                new string[] { },
                oldState.ConfiguredMediaEndpoints,
                oldState.StreamingServiceState,
                new RadioPresetsState(false, null, null),
                oldState.BlacklistedEndpoints,
                oldState.NavigationState,
                new Dictionary<string, ELayoutMode>(),
                new Dictionary<string, EContentSortingOption>()
            );
        }
    }

    /// <summary>
    /// Read-only version-4 snapshot: its properties are get-only, so each part is fixed when the
    /// constructor runs, including when JSON deserialisation calls it through [JsonConstructor].
    /// </summary>
    class AppStateV4 : IAppState
    {
        [JsonConstructor]
        public AppStateV4(HouseState house,
            PinsState pins,
            SelectedRoomState selectedRoom,
            BrowseState browse,
            SearchState search,
            QueueState queue,
            SettingsState settings,
            NavigationState navigation,
            AccountState account,
            OnboardingState onboarding,
            NcsiState ncsi,
            DeviceUpdateState deviceUpdates
            )
        {
            House = house;
            Pins = pins;
            SelectedRoom = selectedRoom;
            Browse = browse;
            Search = search;
            Queue = queue;
            Settings = settings;
            Navigation = navigation;
            Account = account;
            Onboarding = onboarding;
            NCSI = ncsi;
            DeviceUpdates = deviceUpdates;
        }

        /// <summary>
        /// Constant 4, which sends a loaded version-4 state straight to V4toV5Migration.
        /// </summary>
        public uint Version => 4;

        public HouseState House { get; }
        public PinsState Pins { get; }
        public SelectedRoomState SelectedRoom { get; }
        public BrowseState Browse { get; }
        public SearchState Search { get; }
        public QueueState Queue { get; }
        public SettingsState Settings { get; }
        public NavigationState Navigation { get; }
        public AccountState Account { get; }
        public OnboardingState Onboarding { get; }
        public NcsiState NCSI { get; }
        public DeviceUpdateState DeviceUpdates { get; }
    }
}
