/*
 * Reduces SettingsState for each Redux action and writes the persisted part of the result back to
 * IApplicationSettings. Reduce first lets one of its own handlers replace a single top-level
 * field. It then passes the action in turn to the app-update, TorneLio, newsfeed, about and
 * navigation reducers, rebuilding the state only when a sub-reducer returns something different.
 * Each step works on the output of the one before it. If the final state differs from the input,
 * nine preference fields are written to the settings object; Create wires up the sub-reducers.
 */
using meldaTo;

using Core.Common.Redux;
using Redux;
using bravarex.Core.Navigation.Store;
using bravarex.Core.Settings.AppUpdate.Store;
using bravarex.Core.Settings.Newsfeed.Store;
using bravarex.Core.Settings.TorneLio.Store;
using bravarex.Core.Settings.Application;
using bravarex.Core.Settings.About.Store;

namespace bravarex.Core.Settings.Store
{
    internal class SettingsReducer
    {
        /// <summary>
        /// Built in the constructor with fixed arguments rather than injected, so every
        /// SettingsReducer owns its own navigation reducer.
        /// </summary>
        private readonly INavigationReducerComponent navigationReducer;
        private readonly AppUpdateReducer appUpdateReducer;
        /// <summary>
        /// Target of UpdateSettings; Create also hands this same object to the TorneLio and
        /// newsfeed reducers.
        /// </summary>
        private readonly IApplicationSettings fallbackSettings;
        private readonly TorneLioReducer torneLioReducer;
        private readonly NewsfeedReducer newsfeedReducer;
        private readonly AboutReducer aboutReducer;

        public SettingsReducer(ILog log, IApplicationSettings fallbackSettings, AppUpdateReducer appUpdateReducer, TorneLioReducer torneLioReducer, NewsfeedReducer newsfeedReducer, AboutReducer aboutReducer)
        {
            this.fallbackSettings = fallbackSettings;
            this.appUpdateReducer = appUpdateReducer;
            this.torneLioReducer = torneLioReducer;
            this.newsfeedReducer = newsfeedReducer;
            this.aboutReducer = aboutReducer;

            navigationReducer = new NavigationReducerComponent(log, "More", true);
        }

        /// <summary>
        /// Never mutates the incoming state: every change produces a new SettingsState. If no
        /// handler or sub-reducer changes anything, state itself is returned and nothing is
        /// persisted.
        /// </summary>
        public SettingsState Reduce(SettingsState state, IAction action)
        {
            var returnState = state;
            // Null means navigation has not been reduced yet. The PrepareForStartup and AppUpdated
            // cases set it, and the navigation step near the end then uses that value instead of
            // calling navigationReducer.Reduce.
            ComponentNavigationState reducedNavigationState = null;

            switch (action)
            {
                // Clears the current subnet and IP first, then runs the navigation reducer's
                // startup path on the navigation state of that result.
                case PrepareForStartup a:
                    returnState = PrepareForStartup(state, a);
                    reducedNavigationState = navigationReducer.PrepareForStartup(returnState.NavigationState, a);
                    break;
                // Leaves every other field alone and only empties the navigation state; the
                // sub-reducers below still receive the action.
                case AppUpdated a:
                    reducedNavigationState = ComponentNavigationState.Empty;
                    break;
                case SetRootOnReselect a:
                    returnState = SetRootOnReselect(state, a);
                    break;
                case SetSendCrashReports a:
                    returnState = SetSendCrashReports(state, a);
                    break;
                // SettingsMiddleware has already pushed the new value to the tracking manager
                // before the action arrives here. This case only records it in state, and the
                // persistence step then saves it.
                case SetSendAnalytics a:
                    returnState = SetSendAnalytics(state, a);
                    break;
                case SetVerboseImageLogging a:
                    returnState = SetVerboseImageLogging(state, a);
                    break;
                case SetPhysicalButtonsControlDSMVolume a:
                    returnState = SetPhysicalButtonsControlDSMVolume(state, a);
                    break;
                // Subnets, the current subnet and the current IP handled by this and the next
                // cases are kept in state only; UpdateSettings does not write them.
                case SetSubnets a:
                    returnState = SetSubnetsCache(state, a);
                    break;
                case SetPreferredSubnet a:
                    returnState = SetPreferredSubnet(state, a);
                    break;
                case SetCurrentSubnet a:
                    returnState = SetCurrentSubnet(state, a);
                    break;
                case SetCurrentIP a:
                    returnState = SetCurrentIP(state, a);
                    break;
                case SetAutoLockPreference a:
                    returnState = SetAutoLockPreference(state, a);
                    break;
                case SetUpnpLayoutPreference a:
                    returnState = SetUpnpLayoutPreference(state, a);
                    break;
                case SetDefaultPlayModePreference a:
                    returnState = SetDefaultPlayModePreference(state, a);
                    break;
                case SetAppAppearancePreference a:
                    returnState = SetAppAppearancePreference(state, a);
                    break;
            }

            // Sub-reducers run in a fixed order: app update, TorneLio, newsfeed, about, then
            // navigation. Each reads from returnState, which already holds the handler's change
            // and any earlier sub-reducer result.
            var reducedAppUpdateState = appUpdateReducer.Reduce(returnState.AppUpdate, action);
            // Rebuilds only when the sub-reducer hands back a different value. An unchanged
            // sub-state leaves returnState as it was, so an unrelated action can still come out as
            // the original object.
            if (reducedAppUpdateState != returnState.AppUpdate)
            {
                // The 19 arguments must keep the order the SettingsState constructor expects; only
                // the app-update slot takes the new value. The blocks below follow the same
                // pattern, each for its own slot.
                returnState = new SettingsState(
                    returnState.RootOnReselect,
                    returnState.SendCrashReports,
                    returnState.SendAnalytics,
                    returnState.VerboseImageLogging,
                    returnState.PhysicalVolumeButtonsControlDSMVolume,
                    returnState.AutoLockPreference,
                    returnState.UpnpLayoutPreference,
                    returnState.DefaultPlayModePreference,
                    returnState.AppAppearancePreference,
                    returnState.Subnets,
                    returnState.PreferredSubnet,
                    returnState.CurrentSubnet,
                    reducedAppUpdateState,
                    returnState.CurrentIP,
                    returnState.TorneLio,
                    returnState.Newsfeed,
                    returnState.About,
                    returnState.NavigationState,
                    returnState.HttpServerPort
                );
            }

            // Same pattern for the TorneLio slot.
            var reducedTorneLioState = torneLioReducer.Reduce(returnState.TorneLio, action);
            if (reducedTorneLioState != returnState.TorneLio)
            {
                returnState = new SettingsState(
                    returnState.RootOnReselect,
                    returnState.SendCrashReports,
                    returnState.SendAnalytics,
                    returnState.VerboseImageLogging,
                    returnState.PhysicalVolumeButtonsControlDSMVolume,
                    returnState.AutoLockPreference,
                    returnState.UpnpLayoutPreference,
                    returnState.DefaultPlayModePreference,
                    returnState.AppAppearancePreference,
                    returnState.Subnets,
                    returnState.PreferredSubnet,
                    returnState.CurrentSubnet,
                    returnState.AppUpdate,
                    returnState.CurrentIP,
                    reducedTorneLioState,
                    returnState.Newsfeed,
                    returnState.About,
                    returnState.NavigationState,
                    returnState.HttpServerPort
                );
            }

            // Same pattern for the newsfeed slot.
            var reducedNewsfeedState = newsfeedReducer.Reduce(returnState.Newsfeed, action);
            if (reducedNewsfeedState != returnState.Newsfeed)
            {
                returnState = new SettingsState(
                    returnState.RootOnReselect,
                    returnState.SendCrashReports,
                    returnState.SendAnalytics,
                    returnState.VerboseImageLogging,
                    returnState.PhysicalVolumeButtonsControlDSMVolume,
                    returnState.AutoLockPreference,
                    returnState.UpnpLayoutPreference,
                    returnState.DefaultPlayModePreference,
                    returnState.AppAppearancePreference,
                    returnState.Subnets,
                    returnState.PreferredSubnet,
                    returnState.CurrentSubnet,
                    returnState.AppUpdate,
                    returnState.CurrentIP,
                    returnState.TorneLio,
                    reducedNewsfeedState,
                    returnState.About,
                    returnState.NavigationState,
                    returnState.HttpServerPort
                );
            }

            // Same pattern for the about slot.
            var reducedAboutState = aboutReducer.Reduce(returnState.About, action);
            if (reducedAboutState != returnState.About)
            {
                returnState = new SettingsState(
                    returnState.RootOnReselect,
                    returnState.SendCrashReports,
                    returnState.SendAnalytics,
                    returnState.VerboseImageLogging,
                    returnState.PhysicalVolumeButtonsControlDSMVolume,
                    returnState.AutoLockPreference,
                    returnState.UpnpLayoutPreference,
                    returnState.DefaultPlayModePreference,
                    returnState.AppAppearancePreference,
                    returnState.Subnets,
                    returnState.PreferredSubnet,
                    returnState.CurrentSubnet,
                    returnState.AppUpdate,
                    returnState.CurrentIP,
                    returnState.TorneLio,
                    returnState.Newsfeed,
                    reducedAboutState,
                    returnState.NavigationState,
                    returnState.HttpServerPort
                    );
            }

            // Calls navigationReducer.Reduce only when no case above produced a navigation state.
            // Example: for AppUpdated the value is already Empty, so Reduce is skipped, and the
            // state is rebuilt only if its navigation was not already Empty.
            reducedNavigationState = reducedNavigationState ?? navigationReducer.Reduce(returnState.NavigationState, action);
            if (reducedNavigationState != returnState.NavigationState)
            {
                returnState = new SettingsState(
                    returnState.RootOnReselect,
                    returnState.SendCrashReports,
                    returnState.SendAnalytics,
                    returnState.VerboseImageLogging,
                    returnState.PhysicalVolumeButtonsControlDSMVolume,
                    returnState.AutoLockPreference,
                    returnState.UpnpLayoutPreference,
                    returnState.DefaultPlayModePreference,
                    returnState.AppAppearancePreference,
                    returnState.Subnets,
                    returnState.PreferredSubnet,
                    returnState.CurrentSubnet,
                    returnState.AppUpdate,
                    returnState.CurrentIP,
                    returnState.TorneLio,
                    returnState.Newsfeed,
                    returnState.About,
                    reducedNavigationState,
                    returnState.HttpServerPort
                );
            }

            // Persists whenever the result differs from the input, whichever step changed it, so a
            // navigation-only change also rewrites all nine stored preferences. Example:
            // SetRootOnReselect(false) yields a new state that is not the input, so UpdateSettings
            // writes RootOnReselect as false along with the other eight values unchanged.
            if (returnState != state)
                UpdateSettings(returnState);

            return returnState;
        }

        /// <summary>
        /// Keeps every field except two. CurrentSubnet becomes a newly constructed SubnetState and
        /// CurrentIP becomes uint.MaxValue, the same starting values ApplicationSettings.ToState
        /// uses.
        /// </summary>
        private static SettingsState PrepareForStartup(SettingsState state, PrepareForStartup action)
        {
            return new SettingsState(
                state.RootOnReselect,
                state.SendCrashReports,
                state.SendAnalytics,
                state.VerboseImageLogging,
                state.PhysicalVolumeButtonsControlDSMVolume,
                state.AutoLockPreference,
                state.UpnpLayoutPreference,
                state.DefaultPlayModePreference,
                state.AppAppearancePreference,
                state.Subnets,
                state.PreferredSubnet,
                new SubnetState(),
                state.AppUpdate,
                uint.MaxValue,
                state.TorneLio,
                state.Newsfeed,
                state.About,
                state.NavigationState,
                state.HttpServerPort
            );
        }

        /// <summary>
        /// Each Set handler copies all 19 fields and puts the action's value in one position, here
        /// the first. Adding a field to SettingsState means updating every constructor call in this
        /// class and in ApplicationSettings.ToState.
        /// </summary>
        private static SettingsState SetRootOnReselect(SettingsState previousState, SetRootOnReselect action)
        {
            return new SettingsState(
                action.NewValue,
                previousState.SendCrashReports,
                previousState.SendAnalytics,
                previousState.VerboseImageLogging,
                previousState.PhysicalVolumeButtonsControlDSMVolume,
                previousState.AutoLockPreference,
                previousState.UpnpLayoutPreference,
                previousState.DefaultPlayModePreference,
                previousState.AppAppearancePreference,
                previousState.Subnets,
                previousState.PreferredSubnet,
                previousState.CurrentSubnet,
                previousState.AppUpdate,
                previousState.CurrentIP,
                previousState.TorneLio,
                previousState.Newsfeed,
                previousState.About,
                previousState.NavigationState,
                previousState.HttpServerPort
            );
        }

        /// <summary>
        /// Replaces the second argument, SendCrashReports, which UpdateSettings persists.
        /// </summary>
        private static SettingsState SetSendCrashReports(SettingsState previousState, SetSendCrashReports action)
        {
            return new SettingsState(
                previousState.RootOnReselect,
                action.NewValue,
                previousState.SendAnalytics,
                previousState.VerboseImageLogging,
                previousState.PhysicalVolumeButtonsControlDSMVolume,
                previousState.AutoLockPreference,
                previousState.UpnpLayoutPreference,
                previousState.DefaultPlayModePreference,
                previousState.AppAppearancePreference,
                previousState.Subnets,
                previousState.PreferredSubnet,
                previousState.CurrentSubnet,
                previousState.AppUpdate,
                previousState.CurrentIP,
                previousState.TorneLio,
                previousState.Newsfeed,
                previousState.About,
                previousState.NavigationState,
                previousState.HttpServerPort
            );
        }

        /// <summary>
        /// Replaces SendAnalytics, the third argument.
        /// </summary>
        private static SettingsState SetSendAnalytics(SettingsState previousState, SetSendAnalytics action)
        {
            return new SettingsState(
                previousState.RootOnReselect,
                previousState.SendCrashReports,
                action.NewValue,
                previousState.VerboseImageLogging,
                previousState.PhysicalVolumeButtonsControlDSMVolume,
                previousState.AutoLockPreference,
                previousState.UpnpLayoutPreference,
                previousState.DefaultPlayModePreference,
                previousState.AppAppearancePreference,
                previousState.Subnets,
                previousState.PreferredSubnet,
                previousState.CurrentSubnet,
                previousState.AppUpdate,
                previousState.CurrentIP,
                previousState.TorneLio,
                previousState.Newsfeed,
                previousState.About,
                previousState.NavigationState,
                previousState.HttpServerPort
            );
        }

        /// <summary>
        /// Puts the action's sequence reference in the Subnets slot without copying or enumerating
        /// it, so the state holds whatever that sequence yields when read.
        /// </summary>
        private static SettingsState SetSubnetsCache(SettingsState state, SetSubnets action)
        {
            return new SettingsState(
                state.RootOnReselect,
                state.SendCrashReports,
                state.SendAnalytics,
                state.VerboseImageLogging,
                state.PhysicalVolumeButtonsControlDSMVolume,
                state.AutoLockPreference,
                state.UpnpLayoutPreference,
                state.DefaultPlayModePreference,
                state.AppAppearancePreference,
                action.Subnets,
                state.PreferredSubnet,
                state.CurrentSubnet,
                state.AppUpdate,
                state.CurrentIP,
                state.TorneLio,
                state.Newsfeed,
                state.About,
                    state.NavigationState,
                state.HttpServerPort
            );
        }

        /// <summary>
        /// Builds a new SubnetState from the action's value and name for the preferred slot;
        /// UpdateSettings then writes it to fallbackSettings.
        /// </summary>
        private static SettingsState SetPreferredSubnet(SettingsState state, SetPreferredSubnet action)
        {
            return new SettingsState(
                state.RootOnReselect,
                state.SendCrashReports,
                state.SendAnalytics,
                state.VerboseImageLogging,
                state.PhysicalVolumeButtonsControlDSMVolume,
                state.AutoLockPreference,
                state.UpnpLayoutPreference,
                state.DefaultPlayModePreference,
                state.AppAppearancePreference,
                state.Subnets,
                new SubnetState(action.Value, action.Name),
                state.CurrentSubnet,
                state.AppUpdate,
                state.CurrentIP,
                state.TorneLio,
                state.Newsfeed,
                state.About,
                    state.NavigationState,
                state.HttpServerPort
            );
        }

        /// <summary>
        /// Same construction for the current subnet, which is not persisted and is reset by
        /// PrepareForStartup.
        /// </summary>
        private static SettingsState SetCurrentSubnet(SettingsState state, SetCurrentSubnet action)
        {
            return new SettingsState(
                state.RootOnReselect,
                state.SendCrashReports,
                state.SendAnalytics,
                state.VerboseImageLogging,
                state.PhysicalVolumeButtonsControlDSMVolume,
                state.AutoLockPreference,
                state.UpnpLayoutPreference,
                state.DefaultPlayModePreference,
                state.AppAppearancePreference,
                state.Subnets,
                state.PreferredSubnet,
                new SubnetState(action.Value, action.Name),
                state.AppUpdate,
                state.CurrentIP,
                state.TorneLio,
                state.Newsfeed,
                state.About,
                    state.NavigationState,
                state.HttpServerPort
            );
        }

        /// <summary>
        /// Puts the raw uint in the CurrentIP slot; PrepareForStartup later overwrites it with
        /// uint.MaxValue.
        /// </summary>
        private static SettingsState SetCurrentIP(SettingsState state, SetCurrentIP action)
        {
            return new SettingsState(
                state.RootOnReselect,
                state.SendCrashReports,
                state.SendAnalytics,
                state.VerboseImageLogging,
                state.PhysicalVolumeButtonsControlDSMVolume,
                state.AutoLockPreference,
                state.UpnpLayoutPreference,
                state.DefaultPlayModePreference,
                state.AppAppearancePreference,
                state.Subnets,
                state.PreferredSubnet,
                state.CurrentSubnet,
                state.AppUpdate,
                action.IPAddress,
                state.TorneLio,
                state.Newsfeed,
                state.About,
                 state.NavigationState,
                state.HttpServerPort
            );
        }

        /// <summary>
        /// Replaces the sixth argument, AutoLockPreference, which is persisted.
        /// </summary>
        private static SettingsState SetAutoLockPreference(SettingsState state, SetAutoLockPreference action)
        {
            return new SettingsState(
                    state.RootOnReselect,
                    state.SendCrashReports,
                    state.SendAnalytics,
                    state.VerboseImageLogging,
                    state.PhysicalVolumeButtonsControlDSMVolume,
                    action.NewPreference,
                    state.UpnpLayoutPreference,
                    state.DefaultPlayModePreference,
                    state.AppAppearancePreference,
                    state.Subnets,
                    state.PreferredSubnet,
                    state.CurrentSubnet,
                    state.AppUpdate,
                    state.CurrentIP,
                    state.TorneLio,
                    state.Newsfeed,
                    state.About,
                state.NavigationState,
                    state.HttpServerPort
                    );
        }

        /// <summary>
        /// Replaces the seventh argument, UpnpLayoutPreference, which is persisted.
        /// </summary>
        private static SettingsState SetUpnpLayoutPreference(SettingsState state, SetUpnpLayoutPreference action)
        {
            return new SettingsState(
                state.RootOnReselect,
                state.SendCrashReports,
                state.SendAnalytics,
                state.VerboseImageLogging,
                state.PhysicalVolumeButtonsControlDSMVolume,
                state.AutoLockPreference,
                action.UpnpLayoutPreference,
                state.DefaultPlayModePreference,
                state.AppAppearancePreference,
                state.Subnets,
                state.PreferredSubnet,
                state.CurrentSubnet,
                state.AppUpdate,
                state.CurrentIP,
                state.TorneLio,
                state.Newsfeed,
                state.About,
                    state.NavigationState,
                state.HttpServerPort
                    );
        }

        /// <summary>
        /// Replaces the eighth argument, DefaultPlayModePreference, which is persisted.
        /// </summary>
        private static SettingsState SetDefaultPlayModePreference(SettingsState state, SetDefaultPlayModePreference action)
        {
            return new SettingsState(
                state.RootOnReselect,
                state.SendCrashReports,
                state.SendAnalytics,
                state.VerboseImageLogging,
                state.PhysicalVolumeButtonsControlDSMVolume,
                state.AutoLockPreference,
                state.UpnpLayoutPreference,
                action.NewPreference,
                state.AppAppearancePreference,
                state.Subnets,
                state.PreferredSubnet,
                state.CurrentSubnet,
                state.AppUpdate,
                state.CurrentIP,
                state.TorneLio,
                state.Newsfeed,
                state.About,
                    state.NavigationState,
                state.HttpServerPort
                    );
        }

        /// <summary>
        /// Replaces the ninth argument, AppAppearancePreference, which is persisted.
        /// </summary>
        private static SettingsState SetAppAppearancePreference(SettingsState state, SetAppAppearancePreference action)
        {
            return new SettingsState(
                state.RootOnReselect,
                state.SendCrashReports,
                state.SendAnalytics,
                state.VerboseImageLogging,
                state.PhysicalVolumeButtonsControlDSMVolume,
                state.AutoLockPreference,
                state.UpnpLayoutPreference,
                state.DefaultPlayModePreference,
                action.NewPreference,
                state.Subnets,
                state.PreferredSubnet,
                state.CurrentSubnet,
                state.AppUpdate,
                state.CurrentIP,
                state.TorneLio,
                state.Newsfeed,
                state.About,
                    state.NavigationState,
                state.HttpServerPort
                    );
        }

        /// <summary>
        /// Replaces VerboseImageLogging, the fourth argument. UpdateSettings does not write it, so
        /// the value lasts only as long as the in-memory state.
        /// </summary>
        private static SettingsState SetVerboseImageLogging(SettingsState state, SetVerboseImageLogging action)
        {
            return new SettingsState(
                state.RootOnReselect,
                state.SendCrashReports,
                state.SendAnalytics,
                action.IsEnabled,
                state.PhysicalVolumeButtonsControlDSMVolume,
                state.AutoLockPreference,
                state.UpnpLayoutPreference,
                state.DefaultPlayModePreference,
                state.AppAppearancePreference,
                state.Subnets,
                state.PreferredSubnet,
                state.CurrentSubnet,
                state.AppUpdate,
                state.CurrentIP,
                state.TorneLio,
                state.Newsfeed,
                state.About,
                    state.NavigationState,
                state.HttpServerPort
            );
        }

        /// <summary>
        /// Replaces the fifth argument; this flag is among those UpdateSettings persists.
        /// </summary>
        private static SettingsState SetPhysicalButtonsControlDSMVolume(SettingsState state, SetPhysicalButtonsControlDSMVolume action)
        {
            return new SettingsState(
                state.RootOnReselect,
                state.SendCrashReports,
                state.SendAnalytics,
                state.VerboseImageLogging,
                action.IsEnabled,
                state.AutoLockPreference,
                state.UpnpLayoutPreference,
                state.DefaultPlayModePreference,
                state.AppAppearancePreference,
                state.Subnets,
                state.PreferredSubnet,
                state.CurrentSubnet,
                state.AppUpdate,
                state.CurrentIP,
                state.TorneLio,
                state.Newsfeed,
                state.About,
                    state.NavigationState,
                state.HttpServerPort
                    );
        }

        /// <summary>
        /// Writes nine fields on every changed state, even if only one of them moved: the three
        /// flags, the preferred subnet, the four enum preferences and the physical-buttons flag.
        /// Verbose logging, the subnet list, the current subnet, CurrentIP and the nested
        /// sub-states are not written here.
        /// </summary>
        private void UpdateSettings(SettingsState state)
        {
            fallbackSettings.RootOnReselect = state.RootOnReselect;
            fallbackSettings.SendCrashReports = state.SendCrashReports;
            fallbackSettings.SendAnalytics = state.SendAnalytics;
            fallbackSettings.PreferredSubnet = state.PreferredSubnet;
            fallbackSettings.AutoLockPreference = state.AutoLockPreference;
            fallbackSettings.UpnpLayoutPreference = state.UpnpLayoutPreference;
            fallbackSettings.DefaultPlayModePreference = state.DefaultPlayModePreference;
            fallbackSettings.AppAppearancePreference = state.AppAppearancePreference;
            fallbackSettings.PhysicalVolumeButtonsControlDSMVolume = state.PhysicalVolumeButtonsControlDSMVolume;
        }

        /// <summary>
        /// Builds the four sub-reducers: a new AppUpdateReducer, TorneLio and newsfeed reducers
        /// that share fallbackSettings, and an about reducer seeded with an AboutState. That
        /// AboutState is built from the five app description strings in the order given.
        /// </summary>
        public static SettingsReducer Create(ILog log, IApplicationSettings fallbackSettings, string appTitle, string appVersion, string appQuality, string appOsVersion, string xamarinVersion)
        {
            return new SettingsReducer(
                log,
                fallbackSettings,
                new AppUpdateReducer(),
                new TorneLioReducer(fallbackSettings),
                new NewsfeedReducer(fallbackSettings),
                new AboutReducer(new AboutState(appTitle, appVersion, appQuality, appOsVersion, xamarinVersion))
            );
        }
    }
}
