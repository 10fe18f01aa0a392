/*
 * Reads and writes browse values in an ISettings store under fixed string keys, one typed property
 * per key, and combines them into a starting BrowseState in ToState. Each getter asks the store
 * again and falls back to a fresh empty value when the key is absent. Each setter writes straight
 * through, so the class keeps no state beyond the store reference.
 */
using System;
using System.Collections.Generic;
using bravarex.Core.Navigation.Store;
using bravarex.Core.Settings.Application;
using evtaFen;

namespace bravarex.Core.Browse.Store
{
    class BrowseSettings : IBrowseSettings, IFallbackSettings<BrowseState>
    {
        private const string kEndpointCache = "EndpointCache";
        private const string kConfiguredEndpoints = "ConfiguredEndpoints";
        private const string kHiddenEndpoints = "Browse::HiddenEndpoints";
        private const string kNavigationState = "Browse::NavigationState";
        private const string kBlacklistedEndpoints = "Browse::BlacklistedEndpoints";

        private readonly ISettings settings;

        public BrowseSettings(ISettings settings)
        {
            this.settings = settings;
        }

        public List<string> ConfiguredEndpoints
        {
            // When the key is absent, a new empty list is returned, so items added to it are kept
            // only once the list is assigned back through the setter.
            get { return settings.GetValueOrDefault(kConfiguredEndpoints, new List<string>()); }
            set { settings.AddOrUpdateValue(kConfiguredEndpoints, value); }
        }

        public List<string> HiddenEndpoints
        {
            get { return settings.GetValueOrDefault(kHiddenEndpoints, new List<string>()); }
            set { settings.AddOrUpdateValue(kHiddenEndpoints, value); }
        }

        public Dictionary<string, MediaEndpointState> EndpointCache
        {
            get
            {
                return settings.GetValueOrDefault(kEndpointCache, new Dictionary<string, MediaEndpointState>());
            }
            set
            {
                settings.AddOrUpdateValue(kEndpointCache, value);
            }
        }

        public IEnumerable<string> BlacklistedEndpoints
        {
            get { return settings.GetValueOrDefault<IEnumerable<string>>(kBlacklistedEndpoints, new string[0]); }
            set { settings.AddOrUpdateValue(kBlacklistedEndpoints, value); }
        }

        public ComponentNavigationState NavigationState
        {

            get { return settings.GetValueOrDefault(kNavigationState, ComponentNavigationState.Empty); }
            set { settings.AddOrUpdateValue(kNavigationState, value); }
        }

        /// <summary>
        /// ConfiguredEndpoints is read once into a local because each getter call goes back to the
        /// store. That list fills both the unavailable and configured slots, so on restore every
        /// configured endpoint starts as unavailable and none as available. Radio presets are
        /// enabled only when the list contains the exact entry "radio": ["radio","x"] gives true,
        /// ["Radio"] gives false.
        /// </summary>
        public BrowseState ToState()
        {
            var configuredEndpoints = this.ConfiguredEndpoints;
            var hiddenEndpoints = this.HiddenEndpoints;
            var includeRadio  = configuredEndpoints.Contains("radio");

            // The blacklist is copied into a HashSet, which drops duplicates, so ["a","a","b"]
            // gives two ids. The streaming, layout and sorting maps start empty.
            return new BrowseState(
                false,
                EndpointCache,
                (new string[0]),
                configuredEndpoints,
                hiddenEndpoints,
                configuredEndpoints,
                new Dictionary<string, StreamingServiceState>(),
                new Browse.RadioPresets.Store.RadioPresetsState(includeRadio, string.Empty, string.Empty, RadioPresets.Store.ERadioPresetStatus.WaitingForRoom, new List<CyreTro.Os.App.IMediaPreset>(0)),
                new HashSet<string>(this.BlacklistedEndpoints),
                NavigationState,
                new Dictionary<string, ViewModels.ELayoutMode>(),
                new Dictionary<string, Common.ViewModels.ContentSorting.EContentSortingOption>());
        }
    }
}
