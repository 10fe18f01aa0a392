/*
 * Defines the immutable shape of version 2 stored app state; compared with version 1, it types
 * Navigation as NavigationState and adds DeviceUpdates.
 */
using System;
using bravarex.Core.Account.Store;
using bravarex.Core.Browse.Store;
using bravarex.Core.House.Store;
using bravarex.Core.Navigation.Store;
using bravarex.Core.Onboarding.Store;
using bravarex.Core.Pins;
using bravarex.Core.Queue.Store;
using bravarex.Core.Search.Store;
using bravarex.Core.SelectedRoom.Store;
using bravarex.Core.Settings.Store;
using bravarex.Core.Ncsi.Store;
using global::Core.Common.Configuration.DeviceUpdates.Store;
using Newtonsoft.Json;

namespace bravarex.Core.Support.Store.Migration
{
    // ReSharper disable MemberCanBePrivate.Global
    public class AppStateV2 : IAppState
    {
        /// <summary>
        /// Because every property is get-only, Json.NET fills them through this constructor. It
        /// matches each parameter to a JSON property by name without regard to case, which is how
        /// ncsi receives the NCSI value. A property absent from the JSON arrives as null.
        /// </summary>
        [JsonConstructor]
        public AppStateV2(
            HouseState house,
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
            DeviceUpdateState deviceUpdates)
        {
            this.House = house;
            this.Pins = pins;
            this.SelectedRoom = selectedRoom;
            this.Browse = browse;
            this.Search = search;
            this.Queue = queue;
            this.Settings = settings;
            this.Navigation = navigation;
            this.Account = account;
            this.Onboarding = onboarding;
            this.NCSI = ncsi;
            this.DeviceUpdates = deviceUpdates;
        }

        /// <summary>
        /// Fixed at 2. The stored Version field only drives the converter's choice of class and has
        /// no constructor parameter.
        /// </summary>
        public uint Version => 2;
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
