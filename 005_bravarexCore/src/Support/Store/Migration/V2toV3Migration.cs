/*
 * Converts a version-2 app state into version 3 and defines the version-3 shapes it produces. The
 * house is replaced by a default HouseState and the pins by an empty PinsStateV3, so neither keeps
 * version-2 data. Browse is copied into a BrowseStateV3 with its flags reset and its radio presets
 * reshaped, and every other part passes through unchanged. The V3 classes are plain property bags
 * that V3toV4Migration reads next.
 */
using System.Collections.Generic;
using bravarex.Core.Browse.Store;
using bravarex.Core.Navigation.Store;
using Newtonsoft.Json;


namespace bravarex.Core.Support.Store.Migration
{
    class V2toV3Migration : IMigration
    {
        public uint VersionIn => 2;
        public uint VersionOut => 3;

        public IAppState Migrate(IAppState stateIn)
        {
            // Input other than AppStateV2 makes v2State null, and the first member access throws a
            // NullReferenceException.
            var v2State = stateIn as AppStateV2;
            return new AppStateV3(
                new House.Store.HouseState(),
                CreatePinsState(v2State.Pins),
                v2State.SelectedRoom,
                CreateBrowseState(v2State.Browse),
                v2State.Search,
                v2State.Queue,
                v2State.Settings,
                v2State.Navigation,
                v2State.Account,
                v2State.Onboarding,
                v2State.NCSI,
                v2State.DeviceUpdates
                );
        }

        /// <summary>
        /// The old pins state is ignored. Every PinsStateV3 property starts at its default, so
        /// booleans are false and references are null.
        /// </summary>
        private static PinsStateV3 CreatePinsState(Pins.PinsState oldPinsState)
        {
            return new PinsStateV3();
        }

        /// <summary>
        /// The endpoint collections, cache and streaming-service dictionary are assigned as the
        /// same objects, not copied, while edit mode and searching are forced to false. Radio
        /// presets keep Configured, take Name from ConfiguredSourceName and are marked unavailable.
        /// </summary>
        private static BrowseStateV3 CreateBrowseState(BrowseState oldState)
        {
            return new BrowseStateV3
                {
                    AvailableMediaEndpoints = oldState.AvailableMediaEndpoints,
                    UnavailableMediaEndpoints = oldState.UnavailableMediaEndpoints,
                    BlacklistedEndpoints = oldState.BlacklistedEndpoints,
                    ConfiguredMediaEndpoints = oldState.ConfiguredMediaEndpoints,
                    MediaEndpointCache = oldState.MediaEndpointCache,
                    RadioPresetsState = new RadioPresetsStateV3{ Available = false, Configured = oldState.RadioPresetsState.Configured, Name = oldState.RadioPresetsState.ConfiguredSourceName},
                    StreamingServiceState = oldState.StreamingServiceState,
                    IsInEditMode = false,
                    IsSearching = false,
                    NavigationState = oldState.NavigationState
                };
        }
    }

    /// <summary>
    /// Version-3 state snapshot whose parts are set in the constructor. Unlike AppStateV4, every
    /// property here has a public setter.
    /// </summary>
    internal class AppStateV3 : IAppState
    {
        [JsonConstructor]
        public AppStateV3(House.Store.HouseState house,
            PinsStateV3 pins,
            SelectedRoom.Store.SelectedRoomState selectedRoom,
            BrowseStateV3 browse,
            Search.Store.SearchState search,
            Queue.Store.QueueState queue,
            Settings.Store.SettingsState settings,
            Navigation.Store.NavigationState navigation,
            Account.Store.AccountState account,
            Onboarding.Store.OnboardingState onboarding,
            Ncsi.Store.NcsiState ncsi,
            global::Core.Common.Configuration.DeviceUpdates.Store.DeviceUpdateState deviceUpdates)
        {
            House = house;
            Pins = pins;
            SelectedRoom = selectedRoom;
            Browse = browse;
            Search = search;
            Queue = queue;
            Settings = settings;
            Navigation = navigation;
            Onboarding = onboarding;
            Account = account;
            NCSI = ncsi;
            DeviceUpdates = deviceUpdates;
        }

        /// <summary>
        /// Fixed at 3 whatever the contents, so StateMigration picks migrator 3 first for a loaded
        /// version-3 state.
        /// </summary>
        public uint Version => 3;
        public PinsStateV3 Pins { get; set; }
        public BrowseStateV3 Browse { get; set; }
        public House.Store.HouseState House { get; set; }
        public SelectedRoom.Store.SelectedRoomState SelectedRoom { get; set; }
        public Search.Store.SearchState Search { get; set; }
        public Queue.Store.QueueState Queue { get; set; }
        public Settings.Store.SettingsState Settings { get; set; }
        public Account.Store.AccountState Account { get; set; }
        public Onboarding.Store.OnboardingState Onboarding { get; set; }
        public Ncsi.Store.NcsiState NCSI { get; set; }
        public Navigation.Store.NavigationState Navigation { get; set; }
        public global::Core.Common.Configuration.DeviceUpdates.Store.DeviceUpdateState DeviceUpdates { get; set; }
    }

    /// <summary>
    /// Version-3 pins shape. V3toV4Migration does not read it and builds a new PinsState instead.
    /// </summary>
    class PinsStateV3
    {
        public bool Subscribing { get; set; }
        public bool Available { get; set; }
        public bool EditMode { get; set; }
        public PinsCountStateV3 CountState { get; set; }
        public bool AccountPinsEnabled { get; set; }
        public bool CloudConnected { get; set; }
        public HashSet<string> SupportedModes { get; set; }
        public string SubscribedUdn { get; set; }
    }

    /// <summary>
    /// Holds pin counts as uint, so none can be negative.
    /// </summary>
    class PinsCountStateV3
    {
        public uint DeviceMax { get; set; }
        public uint DeviceSparse { get; set; }
        public uint AccountMax { get; set; }
        public uint AccountSparse { get; set; }
    }

    /// <summary>
    /// Version-3 radio presets. V2toV3Migration fills it from the old state, and V3toV4Migration
    /// ignores it and resets the presets.
    /// </summary>
    class RadioPresetsStateV3
    {
        public bool Available { get; set; }
        public string Name { get; set; }
        public bool Configured { get; set; }
    }

    /// <summary>
    /// Version-3 browse shape. V3toV4Migration maps it to BrowseState, carrying over everything
    /// except IsInEditMode and RadioPresetsState.
    /// </summary>
    class BrowseStateV3
    {
        public bool IsInEditMode { get; set; }
        public bool IsSearching { get; set; }
        public IDictionary<string, Browse.Store.MediaEndpointState> MediaEndpointCache { get; set; }
        public IReadOnlyCollection<string> AvailableMediaEndpoints { get; set; }
        public IReadOnlyCollection<string> UnavailableMediaEndpoints { get; set; }
        public IReadOnlyCollection<string> ConfiguredMediaEndpoints { get; set; }
        public IDictionary<string, StreamingServiceState> StreamingServiceState { get; set; }
        public RadioPresetsStateV3 RadioPresetsState { get; set; }
        public IReadOnlyCollection<string> BlacklistedEndpoints { get; set; }
        public ComponentNavigationState NavigationState { get; set; }
    }
}
