using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using bravarex.Core.Common.ViewModels.ContentSorting;
using bravarex.Core.Navigation;
using bravarex.Core.Presentation;
using bravarex.Core.ViewModels;
using MvvmCross;
using meldaTo;

using CyreTro.Os.App;
using Redux;
namespace bravarex.Core;

/// <summary>
/// A router that handles state-based, not route-based navigation.
/// </summary>
internal class BravarexRouter : IBravarexRouter, IDisposable
{
    /// <summary>
    /// The base route.
    /// </summary>
    public const string kBaseRoute = "bravarex";

    /// <summary>
    /// The default tab.
    /// </summary>
    public const string kDefaultTab = "Browse";

    private readonly object lockObject;

    private readonly IStore<AppState> store;

    private readonly IBravarexPresenter presenter;

    // A map from key to handler type for each modal screen.
    private readonly Dictionary<string, IRouter> modalRouters;

    // A map from key to handler type for each tab.
    private readonly Dictionary<string, IRouter> mainTabRouters;

    // The subject for the observable for IsNavigating.
    private readonly BehaviorSubject<bool> isNavigatingObservable;

    // The cancellation token source for any async tasks.
    private readonly CancellationTokenSource cancellationTokenSource;

    // The current tab. This is updated synchronous with the navigation transaction so that we can keep track.
    private string currentTab = string.Empty;

    // For tracking the store subscription.
    private IDisposable? subscription;

    /// <summary>
    /// Creates a new Router.
    /// </summary>
    public BravarexRouter(IStore<AppState> store)
    {
        this.lockObject = new object();

        // Starts as false; a new subscriber is given the current value straight away.
        this.isNavigatingObservable = new BehaviorSubject<bool>(false);

        this.cancellationTokenSource = new CancellationTokenSource();

        // Resolve central dependencies.
        this.presenter = Mvx.IoCProvider!.Resolve<IBravarexPresenter>();

        // A null store falls back to the one registered in the IoC container.
        this.store = store ?? Mvx.IoCProvider!.Resolve<IStore<AppState>>();

        this.modalRouters = new Dictionary<string, IRouter>();
        this.mainTabRouters = new Dictionary<string, IRouter>();

        // The Rooms tab.
        var roomsRouter = new Navigation.Router(
            "Rooms",
            "Rooms",
            this.store,
            new House.HouseNavigationHandler(),
            (state) => state.House.NavigationState);
        // Add throws ArgumentException if two routers share a HandlerKey, so each key must be
        // unique within its dictionary.
        this.mainTabRouters.Add(roomsRouter.HandlerKey, roomsRouter);

        // The Browse tab.
        var browseRouter = new Browse.BrowseRouter(this.store);
        this.mainTabRouters.Add(browseRouter.HandlerKey, browseRouter);

        // The Queue tab.
        var queueRouter = new Navigation.Router(
            "Queue",
            "Queue",
            this.store,
            new Queue.QueueNavigationHandler(),
            (state) => state.Queue.NavigationState);
        this.mainTabRouters.Add(queueRouter.HandlerKey, queueRouter);

        // The Settings tab.
        var settingsRouter = new Settings.SettingsRouter(this.store);
        this.mainTabRouters.Add(settingsRouter.HandlerKey, settingsRouter);

        // The Configuration modal.
        var configurationRouter = new Navigation.Router(
            "Configuration",
            "Configuration",
            this.store,
            new Configuration.DeviceConfiguration.ConfigurationNavigationHandler(),
            (state) => state.Navigation.ConfigurationNavigationState);
        this.modalRouters.Add(configurationRouter.HandlerKey, configurationRouter);

        // The NowPlaying modal.
        var nowPlayingRouter = new Navigation.Router(
            "NowPlaying",
            "NowPlaying",
            this.store,
            new NowPlaying.NowPlayingNavigationHandler(),
            (state) => state.Navigation.NowPlayingNavigationState);
        this.modalRouters.Add(nowPlayingRouter.HandlerKey, nowPlayingRouter);

        // The Discovery modal.
        var discoveryRouter = new Navigation.Router(
            "Discovery",
            "Discovery",
            this.store,
            new Discovery.DiscoveryNavigationHandler(),
            (state) => state.Navigation.DiscoveryNavigationState);
        this.modalRouters.Add(discoveryRouter.HandlerKey, discoveryRouter);

        // The Onboarding modal.
        var onboardingRouter = new Onboarding.OnboardingRouter(this.store);
        this.modalRouters.Add(onboardingRouter.HandlerKey, onboardingRouter);

        // The Volume modal.
        var volumeRouter = new Navigation.Router(
            "Volume",
            "Volume",
            this.store,
            new Common.Volume.VolumeNavigationHandler(),
            (state) => state.Navigation.VolumeNavigationState);
        this.modalRouters.Add(volumeRouter.HandlerKey, volumeRouter);

        // The Fullscreen Artwork modal.
        var fullscreenArtworkRouter = new Navigation.Router(
            "FullscreenArtwork",
            "FullscreenArtwork",
            this.store,
            new Common.ViewModels.Artwork.FullscreenArtworkNavigationHandler(),
            (state) => state.Navigation.FullscreenArtworkNavigationState);
        this.modalRouters.Add(fullscreenArtworkRouter.HandlerKey, fullscreenArtworkRouter);
    }

    /// <summary>
    ///
    /// This indicates whether the router is currently being used to navigate.
    /// This is useful as a subscription to the store may blow up if one of the notifications cause a navigation reentrancy issue.
    /// For instance, you want to stop duration based notifications while WhenIsNavigatingChanges == true.
    ///
    /// </summary>
    public bool IsNavigating { get; private set; }

    /// <summary>
    ///
    /// This indicates whether the router is currently being used to navigate.
    /// This is useful as a subscription to the store may blow up if one of the notifications cause a navigation reentrancy issue.
    /// For instance, you want to stop duration based notifications while WhenIsNavigatingChanges == true.
    ///
    /// </summary>
    public IObservable<bool> WhenIsNavigatingChanges => this.isNavigatingObservable;

    /// <summary>
    /// Starts the router.
    ///
    /// The idea behind this router is that it handles state-based navigation only.
    /// This means that the app's state decides whether components - which can be navigation screen or modals or whatever you want - are shown or not.
    /// App State drives navigation.
    /// The way a router in this app works is so:
    /// - A router is supplied with a list of handlers that handle navigation - a handler for a specific type of component.
    /// - Each handler should know the structure of the state it looks after.
    /// - Each handler is supplied with immutable state snapshots in a callback registered by the router.
    /// - The handler then examines state to see if, based on state, a navigation is required.
    /// - If the handler determines a navigation is required, it does so using the Navigation transaction object provided to it by the router.
    /// - The transaction is listened to by the CoreApplication, and all navigations are propagated through there to the platform.
    /// - From there, the flow is back to the situation where the UI will reflect the returned navigation results.
    /// </summary>
    public void Start()
    {
        // Compares each state's navigation slices, member by member, with the previous state's, so
        // a change elsewhere in AppState never reaches UpdateNavigation.
        this.subscription = Mvx.IoCProvider!.Resolve<IStore<AppState>>()
            .DistinctUntilChanged(state => new
            {
                SelectedTab = state.Navigation.SelectedTab,
                DeviceNavigation = state.Navigation.DeviceNavigationState,
                Browse = state.Browse.NavigationState,
                House = state.House.NavigationState,
                Discovery = state.Navigation.DiscoveryNavigationState,
                NowPlaying = state.Navigation.NowPlayingNavigationState,
                Volume = state.Navigation.VolumeNavigationState,
                Queue = state.Queue.NavigationState,
                Search = state.Search.NavigationState,
                Onboarding = state.Onboarding.NavigationState,
                Settings = state.Settings.NavigationState,
                Configuration = state.Navigation.ConfigurationNavigationState,
                FullscreenArtwork = state.Navigation.FullscreenArtworkNavigationState,
            })
            .Subscribe(state =>
            {
                // A failed navigation is handled here, so this callback always returns normally
                // and the subscription keeps receiving states.
                try
                {
                    this.UpdateNavigation(state);
                }
                catch (Exception ex)
                {
                    Mvx.IoCProvider.Resolve<ILog>()
                        .With("BravarexRouter", "StoreSubscription")
                        .Write("NAVIGATION HAS FAILED.", ex);

                    // If we are on the default tab, fall back to navigating to Browse root (this is a safe place to navigate to as we know it doesn't depend on a navigation).
                    // We have to navigate to root, because the current tab is not guaranteed to be in a valid navigation state (that is the cause of the exception).
                    // Otherwise the failure is rethrown so that it surfaces.
                    if (this.currentTab == BravarexRouter.kDefaultTab)
                    {
                        // We are already on tab we need to fallback on.
                        this.NavigateToBrowseRoot();
                    }
                    else
                    {
                        // Release the navigation lock so later states can still navigate.
                        this.SetIsNavigatingLocked(false);

                        // Rethrow on the watchable thread.
                        var thread = Mvx.IoCProvider.Resolve<IWatchableThread>();
                        // The exception is raised later on the watchable thread, outside this
                        // subscription callback, so it surfaces without escaping into the store
                        // notification.
                        thread.Schedule(() =>
                        {
                            throw new Exception("Navigation failed", ex);
                        });
                    }
                }
            });
    }

    private void NavigateToBrowseRoot()
    {
        // First release the navigation lock.
        this.SetIsNavigatingLocked(false);

        // Now we need to reset the Browse tab too.
        var router = new Browse.BrowseRouter(this.store);
        // Replacing the Browse router drops whatever navigation state the old instance had built
        // up, so Browse starts again from its root.
        this.mainTabRouters[router.HandlerKey] = router;

        // Now we are sorted, let's navigate Browse.
        this.currentTab = string.Empty;
        // currentTab was just cleared, so the next state update always counts as a tab change and
        // runs ChangeAppTab again, even for Browse.
        Mvx.IoCProvider!.Resolve<INavigationService>().NavigateRoot(BravarexRouter.kDefaultTab);
    }

    // The overarching rule is that state drives navigation.

    #region State Lock / IsNavigating
    private void SetIsNavigatingLocked(bool newValue)
    {
        // The lock covers only the field; observers are notified after it is released so their
        // callbacks never run while it is held.
        lock (this.lockObject)
        {
            this.IsNavigating = newValue;
        }

        this.isNavigatingObservable.OnNext(newValue);
    }

    private bool ReadIsNavigatingLocked(bool andSet = false)
    {
        var result = false;
        // Test-and-set: reading false with andSet makes this caller the only one allowed to
        // navigate, and that caller must later release the flag with SetIsNavigatingLocked(false).
        lock (this.lockObject)
        {
            result = this.IsNavigating;

            if (!result && andSet)
            {
                this.IsNavigating = true;
            }
        }

        if (andSet)
        {
            // Notifies whenever andSet is passed, even if the flag was already true, so observers
            // can see true repeated.
            this.isNavigatingObservable.OnNext(this.IsNavigating);
        }

        return result;
    }
    #endregion


    #region Commands

    private void ChangeAppTab(NavigationTransaction transaction, string tabKey)
    {
        // currentTab is also what the failure fallback in Start compares against kDefaultTab.
        this.currentTab = tabKey; // Important we do this before requesting the ViewModel!

        // Create a dummy bundle to commit the change.
        _ = new PresentationBundleBuilder(true, "No-Tab", BravarexRouter.kBaseRoute)
            .SetIsRootSegment()
            .SetTab(tabKey)
            .Build();

        // Throws if the container has no IMainViewModel; UpdateNavigation checks HasTabWithKey
        // first, so tabKey is a known tab here.
        var tabViewModel = Mvx.IoCProvider!.Resolve<IMainViewModel>().ViewModelForTab(tabKey);
        transaction.ChangeAppTab(tabKey, tabViewModel);
    }
    #endregion
    #region Update Navigation

    private void UpdateNavigation(AppState state)
    {
        // Handle changes to the current tab - requires a navigation.
        if (state.Navigation.SelectedTab != null && !this.ReadIsNavigatingLocked(andSet: true))
        {
            var transaction = new NavigationTransaction(this.presenter);

            if (this.currentTab != state.Navigation.SelectedTab)
            {
                // An unknown tab key is only logged; the tab and modal handlers still run and the
                // transaction is still committed.
                if (Mvx.IoCProvider!.Resolve<IMainViewModel>().HasTabWithKey(state.Navigation.SelectedTab))
                {
                    this.ChangeAppTab(transaction, state.Navigation.SelectedTab);
                }
                else
                {
                    Mvx.IoCProvider.Resolve<ILog>()
                        .With("ZensaviaRouter", "UpdateNavigation")
                        .Write("The navigation request was ignored as the selected tab was not found...");
                }
            }

            // Individual main app screen navigation, including modals.
            foreach (var handler in this.mainTabRouters.Values)
            {
                // Every handler writes into the same transaction, so tab and modal changes from
                // one state are committed together.
                handler.HandleNavigation(transaction, state);
            }

            foreach (var handler in this.modalRouters.Values)
            {
                handler.HandleNavigation(transaction, state);
            }

            transaction.Commit();

            // Only reached when the transaction commits without throwing; the failure path in
            // Start handles release otherwise.
            this.SetIsNavigatingLocked(false);
        }
        else
        {
            // Can't Navigate.
            Mvx.IoCProvider!.Resolve<ILog>()
                .With("ZensaviaRouter", "UpdateNavigation")
                    .Write("The navigation request was ignored as the selected tab was null or the router is already navigating...");
        }
    }
    #endregion

    #region IDisposable Support

    /// <summary>
    /// Dispose.
    /// </summary>
    public void Dispose()
    {
        // Do not change this code. Put clean-up code in 'Dispose(bool disposing)' method
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Dispose.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (this.subscription != null)
            {
                // The store subscription goes first, so no further UpdateNavigation call can reach
                // the subject after it is disposed.
                this.subscription.Dispose();
                this.subscription = null;
            }
            this.isNavigatingObservable.Dispose();
            // Cancel comes before Dispose, because a disposed CancellationTokenSource throws
            // ObjectDisposedException on Cancel.
            this.cancellationTokenSource.Cancel();
            this.cancellationTokenSource.Dispose();

            // Dispose handlers.
            foreach (var handler in this.mainTabRouters.Values)
            {
                (handler as IDisposable)?.Dispose();
            }
            foreach (var handler in this.modalRouters.Values)
            {
                (handler as IDisposable)?.Dispose();
            }
        }
    }
    #endregion
}
