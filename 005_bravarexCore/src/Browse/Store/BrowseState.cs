/*
 * Holds the browse part of the application state as an immutable snapshot, where every property is
 * get-only and set once by one of the two constructors. The parameterless constructor fills every
 * member with an empty collection or default. The JSON constructor, used by Newtonsoft when
 * deserializing and by code that builds a state explicitly, stores its arguments as given.
 * GetEndpointTypesFromId looks endpoint kinds up in MediaEndpointCache, so it only knows endpoints
 * already placed in that cache.
 */
using System;
using System.Collections.Generic;
using bravarex.Core.Browse.ViewModels;
using bravarex.Core.Common.ViewModels.ContentSorting;
using bravarex.Core.Navigation.Store;
using Newtonsoft.Json;
using CyreTro.Os.App;

namespace bravarex.Core.Browse.Store
{
    public class BrowseState
    {
        public BrowseState()
        {
            IsSearching = false;
            MediaEndpointCache = new Dictionary<string, MediaEndpointState>();
            AvailableMediaEndpoints = new string[0];
            UnavailableMediaEndpoints = new string[0];
            HiddenMediaEndpoints = new string[0];
            ConfiguredMediaEndpoints = new List<string>();
            StreamingServiceState = new Dictionary<string, StreamingServiceState>();
            // Unlike the explicit construction in BrowseSettings.ToState, the default radio
            // presets state uses the three-argument overload, with radio disabled and null for the
            // other two values.
            RadioPresetsState = new RadioPresets.Store.RadioPresetsState(false, null, null);
            BlacklistedEndpoints = new string[0];
            NavigationState = ComponentNavigationState.Empty;
            BrowseLayoutPreferences = new Dictionary<string, ELayoutMode>();
            SortingPreferences = new Dictionary<string, EContentSortingOption>();
        }

        [JsonConstructor]
        public BrowseState(bool isSearching,
            IDictionary<string, MediaEndpointState> mediaEndpointCache,
            IReadOnlyCollection<string> availableMediaEndpoints,
            IReadOnlyCollection<string> unavailableMediaEndpoints,
            IReadOnlyCollection<string> hiddenMediaEndpoints,
            IReadOnlyCollection<string> configuredMediaEndpoints,
            IDictionary<string, StreamingServiceState> streamingServiceState,
            RadioPresets.Store.RadioPresetsState radioPresetsState,
            IReadOnlyCollection<string> blacklistedEndpoints,
            ComponentNavigationState navigationState,
            IDictionary<string, ELayoutMode> browseLayoutPreferences,
            IDictionary<string, EContentSortingOption> sortingPreferences)
        {
            IsSearching = isSearching;
            MediaEndpointCache = mediaEndpointCache;
            AvailableMediaEndpoints = availableMediaEndpoints;
            UnavailableMediaEndpoints = unavailableMediaEndpoints;
            HiddenMediaEndpoints = hiddenMediaEndpoints;
            ConfiguredMediaEndpoints = configuredMediaEndpoints;
            StreamingServiceState = streamingServiceState;
            RadioPresetsState = radioPresetsState;
            BlacklistedEndpoints = blacklistedEndpoints;
            NavigationState = navigationState;
            // Only layout preferences are replaced by an empty dictionary when null. Every other
            // argument, sortingPreferences included, is stored exactly as passed, so a field
            // missing from the JSON leaves that property null.
            BrowseLayoutPreferences = browseLayoutPreferences ?? new Dictionary<string, ELayoutMode>();
            SortingPreferences = sortingPreferences;
        }

        public bool IsSearching { get; }

        /// <summary>
        /// Keyed by media endpoint id; this is the only source GetEndpointTypesFromId consults.
        /// </summary>
        public IDictionary<string, MediaEndpointState> MediaEndpointCache { get; }
        public IReadOnlyCollection<string> AvailableMediaEndpoints { get; }
        public IReadOnlyCollection<string> UnavailableMediaEndpoints { get; }
        public IReadOnlyCollection<string> HiddenMediaEndpoints { get; }
        public IReadOnlyCollection<string> ConfiguredMediaEndpoints { get; }
        public IDictionary<string, StreamingServiceState> StreamingServiceState { get; }

        public RadioPresets.Store.RadioPresetsState RadioPresetsState { get; }

        public IReadOnlyCollection<string> BlacklistedEndpoints { get; }

        public ComponentNavigationState NavigationState { get; }

        public IDictionary<string, EContentSortingOption> SortingPreferences { get; }
        public IDictionary<string, ELayoutMode> BrowseLayoutPreferences { get; }

        /// <summary>
        /// Returns the Type and SubType recorded for the id in MediaEndpointCache, or (Unknown,
        /// Unknown) when the id is not cached, so callers get a usable pair even for an uncached
        /// endpoint.
        /// </summary>
        public (EMediaEndpointType Type, EMediaEndpointSubType SubType) GetEndpointTypesFromId(string mediaEndpointId)
        {
            MediaEndpointState endpointState = null;
            if (MediaEndpointCache.TryGetValue(mediaEndpointId, out endpointState))
            {
                return (endpointState.Type, endpointState.SubType);
            }
            return (EMediaEndpointType.Unknown, EMediaEndpointSubType.Unknown);
        }
    }
}
