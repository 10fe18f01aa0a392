/*
 * Holds the app's whole Redux-style state as a set of get-only slices, one per feature area, and
 * converts it to and from JSON through AppStateSerialization. No slice can be reassigned, so a
 * change means building a new AppState from new slices. A small extension class adds lookups over
 * the house slice and over the account's cloud feature list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using bravarex.Core.House;
using bravarex.Core.House.Store;
using bravarex.Core.SelectedRoom.Store;
using bravarex.Core.Browse.Store;
using bravarex.Core.Search.Store;
using bravarex.Core.Queue.Store;
using bravarex.Core.Settings.Store;
using bravarex.Core.Account.Store;
using bravarex.Core.Navigation.Store;
using bravarex.Core.Account;
using bravarex.Core.Settings.Application;
using bravarex.Core.Browse;
using bravarex.Core.Support.Store;
using Newtonsoft.Json;
using bravarex.Core.Onboarding.Store;
using bravarex.Core.Ncsi.Store;
using bravarex.Core.ReviewPrompt.Store;
using Core.Common.Configuration.DeviceUpdates.Store;
using Redux;
using Newtonsoft.Json.Linq;

namespace bravarex.Core
{
    public class AppState : IAppState
    {
        /// <summary>
        /// Starts every slice from its own parameterless constructor, so no slice is null in a
        /// freshly built state.
        /// </summary>
        public AppState()
        {
            House = new HouseState();
            SelectedRoom = new SelectedRoomState();
            Browse = new BrowseState();
            Search = new SearchState();
            Queue = new QueueState();
            Settings = new SettingsState();
            Navigation = new NavigationState();
            Account = new AccountState();
            Onboarding = new OnboardingState();
            NCSI = new NcsiState();
            DeviceUpdates = new DeviceUpdateState();
            ReviewPrompt = new ReviewPromptState();
        }

        /// <summary>
        /// Newtonsoft.Json calls this constructor when reading state and matches each parameter to
        /// a JSON property by name. A property missing from the JSON arrives here as null and is
        /// stored as it is.
        /// </summary>
        [JsonConstructor]
        public AppState(
            HouseState house,
            SelectedRoomState selectedRoom,
            BrowseState browse,
            SearchState search,
            QueueState queue,
            SettingsState settings,
            NavigationState navigation,
            AccountState account,
            OnboardingState onboarding,
            NcsiState ncsi,
            DeviceUpdateState deviceUpdates,
            ReviewPromptState reviewPrompt)
        {
            House = house;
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
            ReviewPrompt = reviewPrompt;
        }

        /// <summary>
        /// Fixed at 5 for this class; it is virtual, so a subclass can report another value.
        /// </summary>
        public virtual uint Version => 5u;

        public HouseState House { get; }

        public SelectedRoomState SelectedRoom { get; }

        public BrowseState Browse { get; }

        public SearchState Search { get; }

        public QueueState Queue { get; }

        public SettingsState Settings { get; }

        public AccountState Account { get; }

        public NavigationState Navigation { get; }

        public OnboardingState Onboarding { get; }

        public NcsiState NCSI { get; }

        public DeviceUpdateState DeviceUpdates { get; }

        public ReviewPromptState ReviewPrompt { get; }

        public string ToJson(Formatting formatting = Formatting.Indented, meldaTo.ILog log = null)
        {
            return AppStateSerialization.SerialiseToJson(this, formatting, log);
        }

        public static bool FromJson(out AppState loadedState, string json, meldaTo.ILog log = null)
        {
            return FromJson(out loadedState, json, errorCallback: null, log);
        }

        /// <summary>
        /// Both overloads hand straight to AppStateSerialization and return its success flag, with
        /// the state coming back through the out parameter; the shorter overload passes a null
        /// errorCallback.
        /// </summary>
        public static bool FromJson(out AppState loadedState, string json,
            Action<Exception> errorCallback = null, meldaTo.ILog log = null)
        {
            return AppStateSerialization.DeserializeFromJson(out loadedState, json, errorCallback, log);
        }
    }

    public static class AppStateExtensions
    {
        /// <summary>
        /// Looks up the current room in the house cache and asks checkFunc about each key of its
        /// Udn map, passing the room name as well. It returns the MAC that checkFunc reports for
        /// the first key it accepts, which need not equal that key. It returns null when no room is
        /// current, the room is not cached, or no key is accepted.
        /// </summary>
        private static string GetCurrentRoomMacAddress(AppState state, Func<string, string, (string macAddress, bool found)> checkFunc)
        {
            var currentRoomUdn = state.House.CurrentRoom;

            if (String.IsNullOrEmpty(currentRoomUdn))
            {
                return null;
            }

            if (!state.House.RoomCache.TryGetValue(currentRoomUdn, out RoomState currentRoomState))
            {
                return null;
            }

            var roomName = currentRoomState.Name;

            foreach (var macAddress in currentRoomState.Udn.Keys)
            {
                var (actualMac, found) = checkFunc(macAddress, roomName);
                if (found)
                {
                    return actualMac;
                }
            }

            return null;
        }

        /// <summary>
        /// True only when the account's cloud-enabled feature list contains the beta-endpoint
        /// feature string defined in FeatureToggles.CloudFeatures.
        /// </summary>
        public static bool IsConfiguredToUseBetaEndpoints(this AppState appState) => appState.Account.CloudEnabledFeatures.Contains(FeatureToggles.CloudFeatures.kPeldevioBetaEndpoint);
    }
}
