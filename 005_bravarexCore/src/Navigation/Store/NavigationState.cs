/*
 * An immutable navigation slice that Json.NET can rebuild through the annotated constructor; null
 * section routes become empty ones, so readers never need to check them.
 */
using Newtonsoft.Json;

namespace bravarex.Core.Navigation.Store
{
    /// <summary>
    /// The selected tab and the routes of the modal sections; the tabs keep their routes in their own slices.
    /// </summary>
    public class NavigationState
    {
        /// <summary>
        /// The default state is the default tab with all six routes empty, which the reducer uses
        /// when the state is missing.
        /// </summary>
        public NavigationState()
            : this(NavigationService.kDefaultTabId, ComponentNavigationState.Empty, ComponentNavigationState.Empty, ComponentNavigationState.Empty,
                   ComponentNavigationState.Empty, ComponentNavigationState.Empty, ComponentNavigationState.Empty)
        {
        }

        /// <summary>
        /// Json.NET matches these parameters to the saved properties by name; a section missing
        /// from the saved data arrives as null and becomes Empty below.
        /// </summary>
        [JsonConstructor]
        public NavigationState(string selectedTab,
            ComponentNavigationState configurationNavigationState,
            ComponentNavigationState nowPlayingNavigationState,
            ComponentNavigationState discoveryNavigationState,
            ComponentNavigationState volumeNavigationState,
            ComponentNavigationState fullscreenArtworkNavigationState,
            ComponentNavigationState deviceNavigationState)
        {
            // SelectedTab is taken as given, with no default applied here.
            SelectedTab = selectedTab;
            ConfigurationNavigationState = configurationNavigationState ?? ComponentNavigationState.Empty;
            NowPlayingNavigationState = nowPlayingNavigationState ?? ComponentNavigationState.Empty;
            DiscoveryNavigationState = discoveryNavigationState ?? ComponentNavigationState.Empty;
            VolumeNavigationState = volumeNavigationState ?? ComponentNavigationState.Empty;
            FullscreenArtworkNavigationState = fullscreenArtworkNavigationState ?? ComponentNavigationState.Empty;
            DeviceNavigationState = deviceNavigationState ?? ComponentNavigationState.Empty;
        }

        public string SelectedTab { get; }
        public ComponentNavigationState ConfigurationNavigationState { get; }
        public ComponentNavigationState NowPlayingNavigationState { get; }
        public ComponentNavigationState DiscoveryNavigationState { get; }
        public ComponentNavigationState VolumeNavigationState { get; }
        public ComponentNavigationState FullscreenArtworkNavigationState { get; }
        public ComponentNavigationState DeviceNavigationState { get; }
    }
}
