/*
 * Defines the shape of version 1 stored app state, a deserialization target that the converter
 * hands to the migration step.
 */
using System;
using System.Collections.Generic;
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
using Newtonsoft.Json;

namespace bravarex.Core.Support.Store.Migration
{
    // ReSharper disable MemberCanBePrivate.Global
    // ReSharper disable MemberCanBeInternal
    internal class AppStateV1 : IAppState
    {
        /// <summary>
        /// The value is fixed at 1 and the property is getter-only, so the Version value in the
        /// JSON is not stored; the converter has already used it to choose this class.
        /// </summary>
        public uint Version => 1;
        public NavigationStateV1 Navigation { get; set; }
        public HouseState House { get; set; } 
        public PinsState Pins { get; set; }
        public SelectedRoomState SelectedRoom { get; set; } 
        public BrowseState Browse { get; set; } 
        public SearchState Search { get; set; }
        public QueueState Queue { get; set; } 
        public SettingsState Settings { get; set; }
        public AccountState Account { get; set; }
        public OnboardingState Onboarding { get; set; }
        public NcsiState NCSI { get; set; }
    }

    /// <summary>
    /// Navigation state in its version 1 form, kept as a separate type because AppStateV2 types
    /// Navigation as NavigationState instead.
    /// </summary>
    internal class NavigationStateV1
    {
        public string SelectedTab { get; set; }
        public Dictionary<string, string> RouterState { get; set; }
        public Dictionary<string, NavigationAction> ActionCache { get; set; }
    }
}
