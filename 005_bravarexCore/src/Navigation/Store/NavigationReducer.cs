/*
 * Combines the navigation slice: for each action it runs the six modal section components and
 * works out the selected tab, saving that tab to settings when it changes. A startup action
 * empties the modal routes but keeps the tab. Actions that are not navigation actions return the
 * state untouched, and a result matching the old one is replaced by the old instance itself.
 */
using meldaTo;
using Redux;

namespace bravarex.Core.Navigation.Store
{
    /// <summary>
    /// Reduces the selected tab (kept in settings) and the routes of the modal sections.
    /// </summary>
    internal class NavigationReducer
    {
        private readonly INavigationSettings settings;
        private readonly NavigationReducerComponent configuration;
        private readonly NavigationReducerComponent nowPlaying;
        private readonly NavigationReducerComponent discovery;
        private readonly NavigationReducerComponent volume;
        private readonly NavigationReducerComponent fullscreenArtwork;
        private readonly NavigationReducerComponent device;

        public NavigationReducer(ILog log, INavigationSettings settings)
        {
            this.settings = settings;
            // Every section is built with resetOnStartup set, so none of the modal routes survives
            // a restart; only the selected tab does.
            configuration = new NavigationReducerComponent(log, "Configuration", true);
            nowPlaying = new NavigationReducerComponent(log, "NowPlaying", true);
            discovery = new NavigationReducerComponent(log, "Discovery", true);
            volume = new NavigationReducerComponent(log, "Volume", true);
            fullscreenArtwork = new NavigationReducerComponent(log, "FullscreenArtwork", true);
            device = new NavigationReducerComponent(log, "Device", true);
        }

        public NavigationState Reduce(NavigationState state, IAction action)
        {
            // A missing state starts from the default tab with all routes empty.
            state ??= new NavigationState();
            if (action is global::Core.Common.Redux.PrepareForStartup startup)
            {
                return new NavigationState(state.SelectedTab,
                    configuration.PrepareForStartup(state.ConfigurationNavigationState, startup),
                    nowPlaying.PrepareForStartup(state.NowPlayingNavigationState, startup),
                    discovery.PrepareForStartup(state.DiscoveryNavigationState, startup),
                    volume.PrepareForStartup(state.VolumeNavigationState, startup),
                    fullscreenArtwork.PrepareForStartup(state.FullscreenArtworkNavigationState, startup),
                    device.PrepareForStartup(state.DeviceNavigationState, startup));
            }
            // The same instance is returned, so reference checks downstream see no change.
            if (action is not NavigationAction and not NavigateMultiAction)
            {
                return state;
            }
            var selectedTab = SelectedTab(state.SelectedTab, action);
            if (selectedTab != state.SelectedTab)
            {
                // The setting is written only on a real change, and it is written during
                // reduction, before the new state is returned.
                settings.SelectedTabKey = selectedTab;
            }
            var next = new NavigationState(selectedTab,
                configuration.Reduce(state.ConfigurationNavigationState, action),
                nowPlaying.Reduce(state.NowPlayingNavigationState, action),
                discovery.Reduce(state.DiscoveryNavigationState, action),
                volume.Reduce(state.VolumeNavigationState, action),
                fullscreenArtwork.Reduce(state.FullscreenArtworkNavigationState, action),
                device.Reduce(state.DeviceNavigationState, action));
            return Same(state, next) ? state : next;
        }

        /// <summary>
        /// A multi action takes the tab of its last ChangeAppTab, so tabs A then B select B. With
        /// no ChangeAppTab in it, or for any other action, the current tab stays.
        /// </summary>
        private static string SelectedTab(string selectedTab, IAction action) => action switch
        {
            ChangeAppTab a => a.TabId,
            NavigateMultiAction m => m.Actions.OfType<ChangeAppTab>().LastOrDefault()?.TabId ?? selectedTab,
            _ => selectedTab,
        };

        /// <summary>
        /// Components return their previous instance for actions that are not theirs, so comparing
        /// by reference is enough. For example, a Volume NavigateBack leaves the other five
        /// references equal, and only the Volume one differs.
        /// </summary>
        private static bool Same(NavigationState a, NavigationState b) =>
            a.SelectedTab == b.SelectedTab &&
            ReferenceEquals(a.ConfigurationNavigationState, b.ConfigurationNavigationState) &&
            ReferenceEquals(a.NowPlayingNavigationState, b.NowPlayingNavigationState) &&
            ReferenceEquals(a.DiscoveryNavigationState, b.DiscoveryNavigationState) &&
            ReferenceEquals(a.VolumeNavigationState, b.VolumeNavigationState) &&
            ReferenceEquals(a.FullscreenArtworkNavigationState, b.FullscreenArtworkNavigationState) &&
            ReferenceEquals(a.DeviceNavigationState, b.DeviceNavigationState);
    }
}
