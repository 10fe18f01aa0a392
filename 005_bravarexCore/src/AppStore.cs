/*
 * Wires up the app store. Actions pass through a chain of feature middleware built by
 * AppMiddleware.Create, and then AppReducer.RootReducer builds the next AppState by giving each
 * slice of the current state, together with the action, to one reducer per slice.
 * ExternalStateOverride is the one action that skips the slice reducers and swaps in a whole
 * state. AppReducer.Create builds every slice reducer from the matching section of the settings
 * object, and also passes log and app version details to the settings reducer.
 */
using System;
using System.Collections.Generic;
using bravarex.Core.Account.Store;
using bravarex.Core.Browse.Store;
using bravarex.Core.House.Store;
using bravarex.Core.Navigation.Store;
using bravarex.Core.Onboarding.Store;
using bravarex.Core.Queue.Store;
using bravarex.Core.Search.Store;
using bravarex.Core.Settings.Application;
using bravarex.Core.Settings.Store;
using bravarex.Core.SelectedRoom.Store;
using bravarex.Core.Support.Store;
using CyreTro.Os.App;
using bravarex.Core.Account;
using bravarex.Core.House;
using bravarex.Core.NowPlaying;
using bravarex.Core.NowPlaying.Store;
using Core.Common.Notifications;
using bravarex.Core.ImageLoading;
using bravarex.Core.Ncsi.Store;
using bravarex.Core.Queue;
using bravarex.Core.ReviewPrompt.Store;
using bravarex.Core.Support.Analytics;
using MvvmCross;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Core.Common.Configuration.DeviceUpdates;
using Core.Common.Configuration.DeviceUpdates.Store;
using Redux;

namespace bravarex.Core
{
    /// <summary>
    /// Carries a complete AppState that RootReducer returns in place of the current one, so every
    /// slice is replaced at once.
    /// </summary>
    public class ExternalStateOverride : IAction
    {
        public ExternalStateOverride(AppState newState)
        {
            State = newState;
        }

        public AppState State { get; private set; }
    }

    /// <summary>
    /// Carries no data; only its type identifies it.
    /// </summary>
    public class AppUpdated : IAction
    {
    }

    static class AppMiddleware
    {
        /// <summary>
        /// Builds the middleware in a fixed order, and this list order is the order the store
        /// receives them in.
        /// </summary>
        internal static List<Middleware<AppState>> Create(
            CyreTro.Os.App.IWatchableThread thread,
            meldaTo.ILog log,
            IRoomsManager roomsManager,
            string dsTicketEndpoint,
            INotificationManager notificationManager,
            IQueueManager queueManager,
            ISettingsManager settingsManager,
            IAccountManager accountManager,
            ICloudAssociationsManager cloudAssociationsManager,
            IUpdatableNowPlayingManager nowPlayingManager)
        {
            var middleware = new List<Middleware<AppState>>();
            // Resolves the store from the IoC container each time it is called rather than now.
            // Middleware can therefore be built before the store itself is registered and still
            // reach it when handling actions.
            Func<IStore<AppState>> storeLocator = () => Mvx.IoCProvider.Resolve<IStore<AppState>>();
            middleware.Add(new OnboardingNavigationMiddleware(storeLocator, null).Dispatch);
            middleware.Add(new HouseMiddleware(roomsManager, dsTicketEndpoint, storeLocator).Dispatch);
            middleware.Add(new BrowseMiddleware(thread, log, notificationManager, storeLocator).Dispatch);
            middleware.Add(new MediaEndpointPlaylistMiddleware(log, notificationManager, storeLocator).Dispatch);
            middleware.Add(new SelectedRoomMiddleware(roomsManager, storeLocator).Dispatch);
            middleware.Add(new QueueMiddleware(queueManager).Dispatch);
            middleware.Add(new SettingsMiddleware(settingsManager).Dispatch);
            middleware.Add(new AccountMiddleware(accountManager, cloudAssociationsManager, storeLocator).Dispatch);
            middleware.Add(new NowPlayingMiddleware(nowPlayingManager).Dispatch);
            middleware.Add(new NotificationMiddleware<AppState>(notificationManager).Dispatch);
            middleware.Add(new TrackingMiddleware().Dispatch);
            middleware.Add(new ImageLoadingMiddleware().Dispatch);
            
            // The toggle is read once while the list is built, so changing FeatureToggles.Current
            // later neither adds nor removes this middleware; the default release toggles return
            // true here.
            if (FeatureToggles.Current.DeviceUpdateBackendEnabled)
            {
                // The update manager is also resolved lazily, through a delegate, instead of being
                // passed in.
                middleware.Add(new DeviceUpdateMiddleware<AppState>(() => Mvx.IoCProvider.Resolve<IDeviceUpdateManager>(), log).Dispatch);
            }
            
            return middleware;
        }
    }

    /// <summary>
    /// Each field reduces exactly one AppState slice, and the constructor takes them in the same
    /// order as AppState's JSON constructor.
    /// </summary>
    class AppReducer
    {
        private readonly HouseReducer houseReducer;
        private readonly SelectedRoomReducer selectedRoomReducer;
        private readonly BrowseReducer browseReducer;
        private readonly SearchReducer searchReducer;
        private readonly QueueReducer queueReducer;
        private readonly SettingsReducer settingsReducer;
        private readonly NavigationReducer navigationReducer;
        private readonly AccountReducer accountReducer;
        private readonly OnboardingReducer onboardingReducer;
        private readonly NcsiReducer ncsiReducer;
        private readonly DeviceUpdateReducer deviceUpdateReducer;
        private readonly ReviewPromptReducer reviewPromptReducer;

        public AppReducer(
            HouseReducer houseReducer,
            SelectedRoomReducer selectedRoomReducer,
            BrowseReducer browseReducer,
            SearchReducer searchReducer,
            QueueReducer queueReducer,
            SettingsReducer settingsReducer,
            NavigationReducer navigationReducer,
            AccountReducer accountReducer,
            OnboardingReducer onboardingReducer,
            NcsiReducer ncsiReducer,
            DeviceUpdateReducer deviceUpdateReducer,
            ReviewPromptReducer reviewPromptReducer)
        {
            this.houseReducer = houseReducer;
            this.selectedRoomReducer = selectedRoomReducer;
            this.browseReducer = browseReducer;
            this.searchReducer = searchReducer;
            this.queueReducer = queueReducer;
            this.settingsReducer = settingsReducer;
            this.navigationReducer = navigationReducer;
            this.accountReducer = accountReducer;
            this.onboardingReducer = onboardingReducer;
            this.ncsiReducer = ncsiReducer;
            this.deviceUpdateReducer = deviceUpdateReducer;
            this.reviewPromptReducer = reviewPromptReducer;
        }

        /// <summary>
        /// Every slice reducer sees every action, and a new AppState is built on each call even
        /// when no slice changes. The arguments are positional and follow the AppState
        /// constructor's parameter order, from house through to review prompt.
        /// </summary>
        public AppState RootReducer(AppState state, IAction action)
        {
            // This check comes first so that an override bypasses all slice reducers; the state
            // inside it is returned as it is, even if it is null.
            if (action is ExternalStateOverride)
            {
                return (action as ExternalStateOverride).State;
            }
            return new AppState(
                            houseReducer.Reduce(state.House, action),
                            selectedRoomReducer.Reduce(state.SelectedRoom, action),
                            browseReducer.Reduce(state.Browse, action),
                            searchReducer.Reduce(state.Search, action),
                            queueReducer.Reduce(state.Queue, action),
                            settingsReducer.Reduce(state.Settings, action),
                            navigationReducer.Reduce(state.Navigation, action),
                            accountReducer.Reduce(state.Account, action),
                            onboardingReducer.Reduce(state.Onboarding, action),
                            ncsiReducer.Reduce(state.NCSI, action),
                            deviceUpdateReducer.Reduce(state.DeviceUpdates, action),
                            reviewPromptReducer.Reduce(state.ReviewPrompt, action)
                        );
        }

        /// <summary>
        /// Gives each reducer its section of the settings. SettingsReducer alone also receives the
        /// app title, version, quality, OS version and Xamarin version strings, and the
        /// selected-room, NCSI and review-prompt reducers take no arguments.
        /// </summary>
        public static AppReducer Create(
            IBravarexSettings settings,
            meldaTo.ILog log,
            string appTitle,
            string appVersion,
            string appQuality,
            string appOsVersion,
            string xamarinVersion
            )
        {
            return new AppReducer(
                new HouseReducer(log, settings.House),
                new SelectedRoomReducer(),
                new BrowseReducer(log, settings.Browse),
                new SearchReducer(log, settings.Search),
                new QueueReducer(log),
                SettingsReducer.Create(log, settings.Application, appTitle, appVersion, appQuality, appOsVersion, xamarinVersion),
                new NavigationReducer(log, settings.Navigation),
                new AccountReducer(settings.Account),
                new OnboardingReducer(log, settings.Onboarding),
                new NcsiReducer(),
                new DeviceUpdateReducer(log),
                new ReviewPromptReducer()
            );
        }
    }
}
