/*
 * Builds and wires the whole application core in the constructor, one piece after another. It
 * creates the logger, settings, managers, the Redux store, the topology stack and the support
 * layer, and registers most of them as MvvmCross IoC singletons. The order matters because later
 * pieces receive or resolve earlier ones, and several hookups are scheduled on the watchable
 * thread. Start, Suspend and Resume drive the socket manager, topology and support layer. A
 * product-registration check is queued ten seconds after construction and is cancelled through a
 * shared token source that Suspend cancels. Dispose tears the pieces down roughly in reverse.
 */
using Core.Common.Configuration.DeviceUpdates;
using bravarex.Core.Account;
using bravarex.Core.Browse;
using bravarex.Core.Browse.RadioPresets;
using bravarex.Core.Common;
using bravarex.Core.Common.Notifications;
using bravarex.Core.Common.Snapshots.DataControllers;
using bravarex.Core.Common.ViewModels.Actions.Model;
using bravarex.Core.Configuration.DeviceConfiguration;
using bravarex.Core.House;
using bravarex.Core.ImageLoading;
using bravarex.Core.Navigation;
using bravarex.Core.NowPlaying;
using bravarex.Core.Ncsi;
using bravarex.Core.Pins;
using bravarex.Core.Plugins.Json;
using bravarex.Core.Queue;
using bravarex.Core.ReviewPrompt;
using bravarex.Core.Settings;
using bravarex.Core.Settings.Application;
using bravarex.Core.Settings.AppUpdate;
using bravarex.Core.Settings.AppUpdate.Store;
using bravarex.Core.Settings.Newsfeed;
using bravarex.Core.Settings.TorneLio.Store;
using bravarex.Core.Support;
using bravarex.Core.Support.Analytics;
using bravarex.Core.Support.Store;
using bravarex.Core.Support.Store.Replay;
using bravarex.Core.ViewModels;
using cyneLix;
using teldaBex.DeviceConfiguration;
using teldaBex.DeviceUpdates;
using garviZo;
using garviZo.RequestModels;
using garviZo.ResponseModels;
using MvvmCross;
using MvvmCross.ViewModels;
using CyreTro.Http;
using CyreTro.Net.ControlPoint;
using CyreTro.Os;
using CyreTro.Os.App;
using CyreTro.Os.App.HttpClients;
using CyreTro.Os.App.WebSockets;
using CyreTro.Os.JalleNex.Socket;
using CyreTro.Xen;
using Redux;
using StreamingService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Airable.V2;
using Linn.Ticketing;
using AppUpdated = bravarex.Core.AppUpdated;
using IDataControllerFactory = bravarex.Core.Common.Snapshots.DataControllers.IDataControllerFactory;
using MediaEndpoint = bravarex.Core.Browse.MediaEndpoint;
using Microsoft.Maui.Networking;
using MvvmCross.Base;

namespace bravarex.Core
{
    /// <summary>
    /// Application object for MvvmCross that also serves as IBravarex. All state lives in fields
    /// that the constructor fills in a fixed order. Start, Suspend, Resume, ReportException and
    /// Dispose then act on those fields.
    /// </summary>
    public class App : MvxApplication, IBravarex
    {
        /// <summary>
        /// Limit on collected tracks, passed to StandardTrackCollectorPolicy when the track
        /// collector is built in the constructor.
        /// </summary>
        public const uint kDsMaxTracks = 1000;

        /// <summary>
        /// Cache size passed to TopologyNetwork when the topology chain is built in
        /// ConstructAndConfigureFramework.
        /// </summary>
        private const int kMaxCacheEntries = 3000;
        /// <summary>
        /// Four streaming-service host names, handed to ConfigurableDeviceWatcher only when the
        /// device configuration backend toggle is on.
        /// </summary>
        private readonly static IEnumerable<string> kSupportedStreamingServices = new HashSet<string> { "tidalhifi.com", "qobuz.com", "calmradio.com", "tunein.com" };

        private readonly string appRoot;
        private readonly string dataRoot;
        private readonly string product;
        private readonly string company;
        /// <summary>
        /// Default device-log endpoint. ConstructTorneLio replaces it for the Stable1 and Stable2
        /// qualities, and ConstructAndConfigureStore passes it to AppMiddleware.Create afterwards,
        /// so that replacement has to happen first.
        /// </summary>
        private string dsTicketEndpoint = "http://www-sys.vendor.example/api/device-logs";

        private readonly Logger logger;
        private readonly Version version;

        private readonly IFileSystem fileSystem;

        private readonly CurrentRoomDetailProvider roomNameProvider;

        /// <summary>
        /// Release quality. It selects the ticket endpoints, the news feed location and the set of
        /// update qualities accepted by the auto updater.
        /// </summary>
        private readonly EReleaseQuality quality;
        /// <summary>
        /// Watchable thread. Much of the wiring runs on it through Execute or Schedule, and it is
        /// also handed to most managers.
        /// </summary>
        private readonly IWatchableThread thread;
        private readonly ISystemExtendedInfo systemInfo;
        private readonly ILocalisedTextProvider textProvider;
        private readonly IHttpClientFactory httpClientFactory;
        private readonly IHttpFrameworkFactory httpFrameworkFactory;
        private readonly IHttpWatchdogFactory httpWatchdogFactory;

        private readonly IProductRegistrationClient productRegistrationClient;

        /// <summary>
        /// Assigned in ConstructAndConfigureStore. Only the product-registration notification
        /// buttons read it directly.
        /// </summary>
        private INavigationService navigationService;

        private PinsManager pinsManager;
        private NcsiManager ncsiManager;
        private RoomsManager roomsManager;
        private QueueManager queueManager;
        private BrowseManager browseManager;
        private SocketManager socketManager;
        private AccountManager accountManager;
        private SettingsManager settingsManager;
        private AppUpdateManager appUpdateManager;
        private RadioPresetsManager radioPresetsManager;
        private DeviceUpdateManager deviceUpdateManager;
        private NotificationManager notificationManager;
        private IImageLoadingManager imageLoadingManager;
        private CloudAssociationsManager cloudAssociationsManager;
        private EndpointAvailabilityManager endpointAvailabilityManager;
        private DataControllerFactory dataControllerFactory;
        private ConfigurableDeviceManager deviceConfigurationManager;

        /// <summary>
        /// Assigned once in the constructor from ConstructAndConfigureStore. Every manager built
        /// after that point receives this same instance.
        /// </summary>
        private readonly IStore<AppState> store;

        private IReplayFileWriter replayWriter;
        private StoreDiagnostics storeDiagnostics;
        private StatePersistance statePersistance;
        private ReplayFileManager replayFileManager;
        private TorneLioMiddleware torneLioMiddleware;

        /// <summary>
        /// House and media views over the topology, built in ConstructAndConfigureFramework and
        /// later handed to the browse manager and the room cache.
        /// </summary>
        private StandardHouse house;
        private StandardMedia media;

        /// <summary>
        /// Base of the topology chain. Topology1 wraps it, and each later TopologyN wraps the one
        /// before it, which is why Dispose releases them from 6 down to the network.
        /// </summary>
        private TopologyNetwork topologyNetwork;
        private Topology1 topology1;
        private Topology2 topology2;
        private Topology3 topology3;
        private Topology4 topology4;
        private Topology5 topology5;
        private Topology6 topology6;
        /// <summary>
        /// Filled inside thread.Execute in ConstructAndConfigureFramework, either from the injected
        /// factory or as a new SupportApp.
        /// </summary>
        private IBravarexSupport support;

        /// <summary>
        /// Stays null unless the device configuration or device update toggle is on.
        /// EnsureTopologyVolkanoExists creates it lazily.
        /// </summary>
        private TopologyVolkano topologyVolkano;
        private SupportInjectors supportInjectors;
        private MediaEndpointPlaylistManager playlistManager;
        private MediaEndpointFavouritesManager favouritesManager;
        private Account.Watchers.CloudAssociationListWatcher cloudAssociationsWatcher;
        private StandardRoomCache roomCache;
        private UpdatableDeviceWatcher updatableDeviceWatcher;
        private ConfigurableDeviceWatcher configurableDeviceWatcher;

        /// <summary>
        /// Set at the start of Dispose. Callbacks queued with thread.Schedule check it, so work
        /// queued before disposal does nothing once it runs.
        /// </summary>
        private bool disposed;

        private ohAutoUpdate.AutoUpdate autoUpdate;
        private Settings.Application.BravarexSettings settings;
        private linnCrashReport.Interfaces.ICrashReport crashReport;
        /// <summary>
        /// Owns the managers that need no particular disposal order, such as notifications, now
        /// playing, the track collector, review prompts, device discovery and the news feed.
        /// Dispose releases them together.
        /// </summary>
        private CompositeDisposable disposables = new CompositeDisposable();
        /// <summary>
        /// Set by HasAppUpdated while the store is built. The constructor dispatches AppUpdated
        /// once the store exists.
        /// </summary>
        private bool appUpdated;
        /// <summary>
        /// Kept only so ConfigureCrashReporting can put it into the Sentry options.
        /// </summary>
        private string sentryDsn;
        private bool useBetaLinnEndpoints;

        //used to cancel and delay product registration task
        private CancellationTokenSource productRegistrationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Construction order is fixed by dependencies: logger, rooms, settings, persistence, pins,
        /// queue, crash reporting, account, tickets, store, sockets, browse, framework, injectors,
        /// then optional backends. A null customFeatureToggles falls back to ReleaseFeatureToggles.
        /// A null injectSupportFunc makes a SupportApp. platformImageLoadingManager is asserted
        /// non-null. Passing enableSentry false skips only the Sentry SDK setup.
        /// </summary>
        public App(
            IWatchableThread thread,
            IFileSystem fileSystem,
            string appRoot,
            string dataRoot,
            Version version,
            ISystemExtendedInfo systemInfo,
            string product,
            string company,
            EReleaseQuality quality,
            INetworkInfo networkInfo,
            IExceptionFormatter exceptionFormatter,
            ICryptographyUtilities cryptographyUtility,
            IFrameworkRuntime frameworkRuntime,
            IHttpFrameworkFactory httpFrameworkFactory,
            IHttpWatchdogFactory httpWatchdogFactory,
            IHttpUtility httpUtility,
            Task<IKeyPair> keyPairTask,
            IHttpClientFactory httpClientFactory,
            IClientWebSocketFactory clientWebSocketFactory,
            Func<evtaFen.ISettings, evtaFen.ISecureSettings> secureSettingsFactory,
            IObservable<EventPattern<ConnectivityChangedEventArgs>> networkChanged,
            RequiredAirablePlatformDetails requiredAirablePlatformDetails,
            string sentryDsn,
            IImageLoadingManager platformImageLoadingManager = null,
            Func<IBravarexSupport> injectSupportFunc = null,
            FeatureToggles customFeatureToggles = null,
            bool enableSentry = true
        )
        {
            this.thread = thread;
            this.fileSystem = fileSystem;
            this.appRoot = appRoot;
            this.dataRoot = dataRoot;
            
            this.version = version;
            this.systemInfo = systemInfo;
            this.product = product;
            this.company = company;
            this.quality = quality;
            this.httpClientFactory = httpClientFactory;
            this.httpFrameworkFactory = httpFrameworkFactory;
            this.httpWatchdogFactory = httpWatchdogFactory;

            // Resolved rather than passed in, so the platform must register ILocalisedTextProvider
            // before constructing App.
            this.textProvider = Mvx.IoCProvider.Resolve<ILocalisedTextProvider>();
            this.sentryDsn = sentryDsn;
            
            // Registered before anything else so that pieces built later that resolve IBravarex
            // find this instance.
            Mvx.IoCProvider.RegisterSingleton<IBravarex>(this);
            Mvx.IoCProvider.RegisterSingleton(thread);
            Mvx.IoCProvider.RegisterSingleton(clientWebSocketFactory);
            Mvx.IoCProvider.RegisterSingleton(httpClientFactory);

            // Must be set before any toggle is read. Every FeatureToggles.Current check below
            // depends on this assignment.
            FeatureToggles.Current = customFeatureToggles ?? new ReleaseFeatureToggles();

            // Created before any manager because each one receives logger.AppLog.
            logger = new Logger(this.fileSystem);
            
            Mvx.IoCProvider.RegisterSingleton(logger.AppLog);
            
            notificationManager = new NotificationManager();
            Mvx.IoCProvider.RegisterSingleton<global::Core.Common.Notifications.INotificationManager>(notificationManager);
            disposables.Add(notificationManager);

            // Creates roomCache and roomsManager. Both must exist before
            // ConstructAndConfigureStore, which passes roomsManager to the middleware, and before
            // SubscribeManagersToStore.
            ConstructRoomsManagerAndWatchers(thread, logger.AppLog, notificationManager, textProvider);
            // Settings must exist before LoadPreviousState(settings) and before crash reporting,
            // which reads InstallId, Email and the name fields from them.
            ConstructSettings(fileSystem, logger.AppLog, keyPairTask, secureSettingsFactory);
            
            var actionsSnapshotManager = new ActionsSnapshotManager(logger.AppLog);
            Mvx.IoCProvider.RegisterSingleton<IActionsSnapshotManager>(actionsSnapshotManager);

            var nowPlayingManager = new NowPlayingManager();
            Mvx.IoCProvider.RegisterSingleton<INowPlayingManager>(nowPlayingManager);
            disposables.Add(nowPlayingManager);
            
            favouritesManager = new MediaEndpointFavouritesManager();
            Mvx.IoCProvider.RegisterSingleton<IMediaEndpointFavouritesManager>(favouritesManager);

            playlistManager = new MediaEndpointPlaylistManager();
            Mvx.IoCProvider.RegisterSingleton<IMediaEndpointPlaylistManager>(playlistManager);

            // The parameter defaults to null, but this manager is registered and later subscribed
            // to the store, so the platform is expected to supply one.
            Do.Assert(platformImageLoadingManager != null);
            imageLoadingManager = platformImageLoadingManager;
            Mvx.IoCProvider.RegisterSingleton(imageLoadingManager);
            
            // Not registered in IoC here. It is subscribed to the store later in
            // SubscribeManagersToStore and disposed in Dispose.
            radioPresetsManager = new RadioPresetsManager(logger.AppLog, thread);
            
            // The persistence toggle is read here as well, so persistence and the replay writer
            // follow the same switch.
            statePersistance = new StatePersistance(logger.AppLog, fileSystem, appRoot, dataRoot,
                FeatureToggles.Current.StatePersistanceEnabled, 500);

            // A failed load is fatal only when persistence is enabled: it logs and throws
            // InvalidOperationException. With persistence disabled, the failure is ignored and
            // startup continues from whatever PendingState holds.
            if (!statePersistance.LoadPreviousState(settings))
            {
                if (FeatureToggles.Current.StatePersistanceEnabled)
                {
                    logger.AppLog.With(nameof(App), "ctr").Write("LoadPreviousState failed");
                    throw new InvalidOperationException();
                }
            }

            // Read before the store exists, so the account and cloud association managers choose
            // their endpoints from the persisted state. With no pending state, beta defaults to
            // false.
            var pendingState = statePersistance?.PendingState;
            var beta = pendingState?.IsConfiguredToUseBetaEndpoints() ?? false;

            ConstructPinsManager(thread, textProvider, notificationManager, logger.AppLog);
            ConstructQueueManager(thread, logger.AppLog);
            // The account manager reports a refused sign-in to the crash reporter, so crash
            // reporting is set up before it.
            ConfigureCrashReporting(networkInfo, exceptionFormatter, cryptographyUtility, frameworkRuntime, settings, logger, httpClientFactory, enableSentry);
            ConstructAccountAndCloudAssociationManager(thread, logger.AppLog, beta);
            ConstructTorneLio(frameworkRuntime, networkInfo, logger, settings);
            // The store needs roomsManager, queueManager, settingsManager, accountManager and
            // cloudAssociationsManager, because AppMiddleware.Create receives them. It also needs
            // torneLioMiddleware and dsTicketEndpoint, so those constructors must run first.
            store = ConstructAndConfigureStore(fileSystem, logger.AppLog, settings, nowPlayingManager, notificationManager);
            
            SubscribeManagersToStore(thread, store);
            
            // Read again from the store, whose state began from the same pending state and has
            // already handled PrepareForStartup. The socket endpoints therefore follow the store's
            // view.
            beta = store.GetState().IsConfiguredToUseBetaEndpoints();
            
            // The beta flag picks matching beta or production base addresses for both the HTTPS
            // session endpoint and the WebSocket endpoint.
            socketManager = new SocketManager(
                accountManager.JalleNexAuthentication,
                new SocketSessionsEndpoint(logger.AppLog, httpClientFactory),
                clientWebSocketFactory,
                beta ? "https://beta-api.vendor.example" : "https://api.vendor.example",
                beta ? "wss://beta-api.vendor.example" : "wss://api.vendor.example",
                logger.AppLog);

            // Needs the store, so it can only be built here. It is disposed first in Dispose.
            roomNameProvider = new CurrentRoomDetailProvider(store, logger.AppLog, textProvider);
            Mvx.IoCProvider.RegisterSingleton<ICurrentRoomDetailProvider>(roomNameProvider);

            var layoutPreferenceManager = new LayoutPreferenceManager(logger.AppLog, store);
            Mvx.IoCProvider.RegisterSingleton<ILayoutPreferenceManager>(layoutPreferenceManager);

            // True only when a persisted version exists and differs from the running one. For
            // example, persisted 1.2.0 running as 1.3.0 dispatches AppUpdated, while a first run
            // with nothing persisted does not.
            if (appUpdated)
            {
                store.Dispatch(new AppUpdated());
            }
            
            // A single tracking service is passed to the manager as a one-element list.
            var trackingService = new SentryTrackingService();
            // Analytics start enabled or disabled according to the SendAnalytics value in the
            // store's current state at startup. It is registered before the BrowseManager,
            // whose endpoints log a TrackEvent as soon as the stored account's sign-in answers.
            var trackingManager = new TrackingManager(new List<ITrackingService>{trackingService}, logger.AppLog, store.GetState().Settings.SendAnalytics);
            Mvx.IoCProvider.RegisterSingleton<ITrackingManager>(trackingManager);

            // Local factory handed to BrowseManager so that each proxy endpoint it gets is wrapped
            // in a MediaEndpoint that logs to the app log.
            MediaEndpoint MakeMediaEndpoint(IProxyMediaEndpoint proxyMediaEndpoint) => new MediaEndpoint(proxyMediaEndpoint, logger.AppLog);

            // These checks run only in debug builds. All three platform strings go into the device
            // description built next.
            CyreTro.Os.App.Do.DebugAssert(!string.IsNullOrEmpty(requiredAirablePlatformDetails.DeviceOS), "DeviceOS is required for Airable V2");
            CyreTro.Os.App.Do.DebugAssert(!string.IsNullOrEmpty(requiredAirablePlatformDetails.DeviceOSVersion), "DeviceOSVersion is required for Airable V2");
            CyreTro.Os.App.Do.DebugAssert(!string.IsNullOrEmpty(requiredAirablePlatformDetails.DeviceDetails), "DeviceDetails are required for Airable V2");

            // InstallId is non-empty here because ConstructSettings generates one when it is
            // missing.
            var airableDevice = new AirableDeviceDescription(
                settings.Application.InstallId,
                requiredAirablePlatformDetails.DeviceOS,
                requiredAirablePlatformDetails.DeviceOSVersion,
                requiredAirablePlatformDetails.DeviceDetails,
                version.ToString());
            
                // BrowseManager needs the store and the favourites and playlist managers.
                // EndpointAvailabilityManager takes the browse manager, and DataControllerFactory
                // takes the availability manager, so these three must be built in this order.
                browseManager = new BrowseManager(
                store,
                thread,
                MakeMediaEndpoint,
                logger.AppLog,
                this.httpClientFactory,
                favouritesManager,
                playlistManager,
                airableDevice);
                
                Mvx.IoCProvider.RegisterSingleton<IBrowseManager>(browseManager);
            
                endpointAvailabilityManager = new EndpointAvailabilityManager(logger.AppLog, store, browseManager);
                Mvx.IoCProvider.RegisterSingleton<IEndpointAvailabilityManager>(endpointAvailabilityManager);
                
                dataControllerFactory = new DataControllerFactory(logger.AppLog, store, thread, textProvider, endpointAvailabilityManager);
                Mvx.IoCProvider.RegisterSingleton<IDataControllerFactory>(dataControllerFactory);

            // autoUpdate and appUpdateManager exist only under this toggle. Start checks the same
            // toggle before calling autoUpdate.Start.
            if (FeatureToggles.Current.UpdateManagerEnabled)
            {
                ConstructUpdateManager(frameworkRuntime, httpUtility);
            }

            // With the toggle off, ncsiManager stays null, and Dispose uses ?. for it. When it is
            // on, startup connectivity is checked immediately.
            if (FeatureToggles.Current.EnableNcsi)
            {
                ncsiManager = new NcsiManager(store, networkChanged, notificationManager, textProvider, logger.AppLog);
                ncsiManager.CheckStartupConnectivity();
            }

            // Must follow the socket, browse, pins and room cache setup, because the cloud
            // association watcher takes socketManager and the scheduled hookups use browseManager,
            // pinsManager and the room cache.
            ConstructAndConfigureFramework(
                injectSupportFunc,
                roomCache,
                trackingManager,
                logger,
                accountManager,
                cloudAssociationsManager,
                networkChanged,
                pinsManager);

            // Track collector capped at kDsMaxTracks (1000) through its policy, and owned by
            // disposables.
            var trackCollector = new TrackCollector(thread, new StandardTrackCollectorPolicy(new TagManager(), kDsMaxTracks));
            Mvx.IoCProvider.RegisterSingleton<ITrackCollector>(trackCollector);
            disposables.Add(trackCollector);

            // Returns an empty array when the state or its house is null, so the injectors never
            // receive null.
            IEnumerable<string> GetSupportedLocations() => store.GetState()?.House?.GetRoomLocations() ?? Array.Empty<string>();
            
            // Callbacks for added and removed items: devices notify roomsManager before being
            // added to topologyNetwork, and servers notify browseManager. The lambdas read the
            // fields when they are invoked, not when they are created.
            supportInjectors = new SupportInjectors(logger.AppLog,
                d => { roomsManager.OnDeviceReported(); topologyNetwork.Add(d); },
                d => topologyNetwork.Remove(d),
                d => { browseManager.OnServerReported(); topologyNetwork.Add(d);},
                d => topologyNetwork.Remove(d),
                GetSupportedLocations
                );
            Mvx.IoCProvider.RegisterSingleton<ISupportInjectors>(supportInjectors);
            
            var datumShuffler = new DatumShuffler();
            Mvx.IoCProvider.RegisterSingleton<IDatumShuffler>(datumShuffler);

            // The news feed manager is built later on the thread. See ConstructNewsFeedManager.
            if (FeatureToggles.Current.NewsFeedEnabled)
            {
                ConstructNewsFeedManager(thread, logger.AppLog, this.httpClientFactory);
            }

            // EnsureTopologyVolkanoExists needs support, topologyNetwork and supportInjectors, all
            // created above. If both backends are on, they share one TopologyVolkano.
            if (FeatureToggles.Current.DeviceConfigurationBackendEnabled)
            {
                EnsureTopologyVolkanoExists();
                configurableDeviceWatcher = new ConfigurableDeviceWatcher(logger.AppLog, thread, topologyVolkano, kSupportedStreamingServices);
                deviceConfigurationManager = new ConfigurableDeviceManager(configurableDeviceWatcher, thread);
                Mvx.IoCProvider.RegisterSingleton<IConfigurableDeviceManager>(deviceConfigurationManager);
            }
            
            if (FeatureToggles.Current.DeviceUpdateBackendEnabled)
            {
                EnsureTopologyVolkanoExists();
                updatableDeviceWatcher = new UpdatableDeviceWatcher(logger.AppLog, thread, topologyVolkano);

                // Resolves the navigation service when the details action is invoked, rather than
                // capturing it now.
                void OnDeviceUpdatesDetails() => Mvx.IoCProvider.Resolve<INavigationService>().NavigateInto("Rooms", "device-updates");
                deviceUpdateManager = new DeviceUpdateManager(updatableDeviceWatcher, thread, logger.AppLog, store, textProvider, notificationManager, OnDeviceUpdatesDetails);
                Mvx.IoCProvider.RegisterSingleton<IDeviceUpdateManager>(deviceUpdateManager);

                // The refresh callback uses ?. so it does nothing if supportInjectors has been
                // cleared by Dispose.
                var deviceDiscoveryHelper = new DeviceDiscoveryHelper(thread, topologyVolkano, store,
                    () => supportInjectors?.Refresh(false, true)); // For CXN-1733
                disposables.Add(deviceDiscoveryHelper);
            }

            // One manager serves both the rating and the review prompt toggles.
            if (FeatureToggles.Current.RatingPromptEnabled || FeatureToggles.Current.ReviewPromptEnabled)
            {
                var reviewPromptManager = new ReviewPromptManager();
                Mvx.IoCProvider.RegisterSingleton<IReviewPromptManager>(reviewPromptManager);
                disposables.Add(reviewPromptManager);
            }

            // Product Registration
            productRegistrationClient = new ProductRegistrationClient(this.httpClientFactory, logger.AppLog, FeatureToggles.Current.UseTestDataForDeviceRegistration);
            // Registered even when the registration prompt toggle is off.
            Mvx.IoCProvider.RegisterSingleton(productRegistrationClient);

            // Three stages: wait, build the product list on the thread, then query and notify.
            // Each stage gets the shared token, so Suspend cancelling it before the wait ends
            // stops the chain.
            if (FeatureToggles.Current.RegistrationPromptEnabled)
            {
                
                // TimeSpan.FromSeconds(10).TotalMilliseconds is 10000.0, so the cast gives a 10000
                // ms delay.
                Task.Delay((int)TimeSpan.FromSeconds(10).TotalMilliseconds, productRegistrationTokenSource.Token)
                    .ContinueWith(t =>
                    {
                        // A cancelled delay yields a null model, and the next stage treats null as
                        // nothing to send.
                        if (t.IsCanceled)
                        {
                            return default;
                        }
                        // A failed delay is logged with its base exception and also yields null.
                        if (t.IsFaulted)
                        {
                            logger.AppLog.With("ProductRegistration", "Delay Task").Write("Failed", t.Exception!.GetBaseException()!);
                            return default;
                        }

                        SerialNumberCheckRequestModel requestModel = default;

                        // The product list is built on the watchable thread, and the result comes
                        // back through the captured requestModel local.
                        thread.Execute(() =>
                        {
                            // this produces data for the test staging service
                            if (FeatureToggles.Current.UseTestDataForDeviceRegistration)
                            {
                                requestModel = new SerialNumberCheckRequestModel
                                {
                                    Products = new List<SerialNumberCheckProduct>
                                    {
                                        new()
                                        {
                                            Sn = "1133753",
                                            RoomName = "Room 1",
                                            ProductName = "Klimax DSM"
                                        },
                                    }
                                };
                            }
                            else
                            {
                                // Each configurable device becomes one product, with its id as Sn,
                                // its name and its room. Two devices therefore give a two-item
                                // list.
                                var deviceList = deviceConfigurationManager.GetAllDevices();

                                requestModel = new SerialNumberCheckRequestModel
                                {
                                    Products = deviceList
                                        .Select(device =>
                                        {
                                            var info = device.ProductInformation.Value;

                                            return new SerialNumberCheckProduct { 
                                                Sn = info.ProductId, 
                                                ProductName = info.Name, 
                                                RoomName = info.Room
                                            };
                                        })
                                        .ToList()
                                };
                            }
                        });

                        // Null if the thread block never assigned a model.
                        return requestModel;

                    }, productRegistrationTokenSource.Token)
                    .ContinueWith(async t =>
                    {
                        // ignore if cancelled
                        if (t.IsCanceled)
                        {
                            return;
                        }

                        if (t.IsFaulted)
                        {
                            logger.AppLog.With("ProductRegistration", "Request Task").Write("Failed", t.Exception!.GetBaseException()!);
                            return;
                        }

                        // Safe to read here because the faulted and cancelled cases returned
                        // above.
                        var requestModel = t.Result;

                        if (requestModel is null)
                        {
                            return;
                        }
                        
                        try
                        {
                            // Uses the same token, so a Suspend during the request cancels it, and
                            // the resulting exception lands in the catch below.
                            var response = await productRegistrationClient.CheckSerialNumbers(requestModel, productRegistrationTokenSource.Token);

                            // A null response or a null info list is treated as no eligible
                            // systems and is only logged.
                            if (response?.ProductRegistrationInfos is not null)
                            {
                                // Localised text under that key, with the given English text as
                                // the fallback.
                                var message =
                                    textProvider.Text("ProductsEligibleForRegistrationFormatMessage", "Claim your free Hi-res streaming plan with Qobuz (available in select territories). Tap here to learn more.");

                                // Short, info-priority notification that can be tapped and stays
                                // until dismissed by hand. The store is supplied through a
                                // factory.
                                var builder = new global::Core.Common.Notifications.NotificationBuilder(
                                    this,
                                    message,
                                    global::Core.Common.Notifications.ENotificationDuration.Short,
                                    () => store, 
                                    global::Core.Common.Notifications.ENotificationPriority.Info,
                                    global::Core.Common.Notifications.ENotificationOptions.Interactable | global::Core.Common.Notifications.ENotificationOptions.ManualDismiss
                                );

                                // Captured before the buttons are built, so both deferral buttons
                                // send exactly the serial numbers that were checked.
                                string[] serialNumbers = requestModel.Products.Select(prod => prod.Sn).ToArray();
                                // "Claim now" opens the registration form with the returned infos.
                                // The other two defer the check, temporarily or permanently.
                                var buttonInfos = new List<global::Core.Common.Notifications.NotificationButtonInfo>
                                {
                                    new()
                                    {
                                        Title = "Claim now",
                                        InvocationHandler = () =>
                                        {
                                            SettingsNavigationHandler.NavigateToProductRegistrationForm(navigationService, response.ProductRegistrationInfos);
                                        }

                                    },
                                    new()
                                    {
                                        Title = "Ask me later",
                                        InvocationHandler = () => { 
                                            productRegistrationClient.DeferCheck(serialNumbers, productRegistrationTokenSource.Token);
                                        }
                                    },
                                    new()
                                    {
                                        Title = "No thanks",
                                        InvocationHandler = () => { 
                                            // permanently separates "No thanks" from "Ask me
                                            // later" when the deferral is sent. The same serial
                                            // numbers are sent in both cases.
                                            productRegistrationClient.DeferCheck(serialNumbers, productRegistrationTokenSource.Token, permanently: true);
                                        }
                                    }
                                };

                                builder.AddCustomButtons(buttonInfos);

                                // Tapping the notification body does the same as "Claim now".
                                var navigateToFormAction = new Action(() => {
                                    SettingsNavigationHandler.NavigateToProductRegistrationForm(navigationService, response.ProductRegistrationInfos);
                                });

                                builder.SetInteractionAction((_) => navigateToFormAction?.Invoke());

                                builder.SetIcon(global::Core.Common.Notifications.ENotificationIcon.Info);

                                var notification = builder.Build();

                                notificationManager.ShowNotification(notification);
                            }
                            else
                            {
                                logger.AppLog.With("Product Registration", "Request Task").Write("No systems eligible for registration");
                            }
                        }
                        catch (Exception e)
                        {
                            // Any failure in the request or in building the notification is logged
                            // here and does not escape the task.
                            logger.AppLog.With("Product Registration", "Request Task").Write("Failed to make request or respond to result.", e);
                        }

                    }, productRegistrationTokenSource.Token);
            }
        }


        /// <summary>
        /// Gives code in this assembly access to the logger's log texts.
        /// </summary>
        internal Logger Logger => logger;

        /// <summary>
        /// Runs once, guarded by the disposed flag, which is set first so scheduled callbacks see
        /// it. Fields are nulled after disposal so that later ?. calls in Suspend and Resume skip
        /// them. Watchers go before their managers, topology layers go from the outermost inward,
        /// and the logger goes last so the other pieces can still log while they are disposed.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;

                roomNameProvider.Dispose();
                
                replayFileManager?.Dispose();
                replayFileManager = null;

                storeDiagnostics?.Dispose();
                storeDiagnostics = null;

                statePersistance?.Dispose();
                statePersistance = null;

                settings?.Dispose();
                settings = null;

                ncsiManager?.Dispose();
                ncsiManager = null;

                // Releases everything added to the composite, including a news feed manager if its
                // scheduled creation already ran.
                disposables?.Dispose();
                disposables = null;

                productRegistrationTokenSource?.Dispose();
                productRegistrationTokenSource = null;

                // The router and the main view model live in the IoC container rather than in
                // fields, so they are resolved here to be disposed.
                Mvx.IoCProvider.Resolve<IBravarexRouter>().Dispose();

                (Mvx.IoCProvider.Resolve<IMainViewModel>() as BravarexViewModel)?.Dispose();

                deviceUpdateManager?.Dispose();
                deviceUpdateManager = null;

                deviceConfigurationManager?.Dispose();
                deviceConfigurationManager = null;

                updatableDeviceWatcher?.Dispose();
                updatableDeviceWatcher = null;

                configurableDeviceWatcher?.Dispose();
                configurableDeviceWatcher = null;

                autoUpdate?.Dispose();
                autoUpdate = null;

                appUpdateManager?.Dispose();
                appUpdateManager = null;

                roomCache.Dispose();

                cloudAssociationsWatcher?.Dispose();
                cloudAssociationsWatcher = null;

                socketManager?.Dispose();
                socketManager = null;

                endpointAvailabilityManager?.Dispose();
                endpointAvailabilityManager = null;

                dataControllerFactory?.Dispose();
                dataControllerFactory = null;

                queueManager.Dispose();
                pinsManager.Dispose();
                roomsManager.Dispose();
                browseManager.Dispose();
                radioPresetsManager?.Dispose();

                roomCache.Dispose();

                media.Dispose();
                
                house.Dispose();

                // Reverse of construction: each TopologyN wraps the one before it, so the outer
                // layers go before topologyNetwork.
                topology6?.Dispose();
                topology5?.Dispose();
                topology4?.Dispose();
                topology3?.Dispose();
                topology2?.Dispose();
                topology1?.Dispose();
                topologyNetwork?.Dispose();
                
                // Removed from the injectors before either is disposed, while supportInjectors is
                // still alive.
                if (topologyVolkano is not null)
                {
                    supportInjectors.RemoveInjectorAllWatcher(topologyVolkano);
                    topologyVolkano.Dispose();
                    topologyVolkano = null;
                }

                supportInjectors?.Dispose();
                supportInjectors = null;

                support.Dispose();

                accountManager.Dispose();
                playlistManager.Dispose();
                favouritesManager.Dispose();

                imageLoadingManager?.Dispose();
                imageLoadingManager = null;
                
                // Last, after every other piece that might write to the app log.
                logger.Dispose();
            }
        }

        /// <summary>
        /// MvvmCross hook. It registers the JSON converter type and makes BravarexViewModel the
        /// start view model.
        /// </summary>
        public override void Initialize()
        {
            Mvx.IoCProvider.RegisterType<IMvxJsonConverter, BravarexJsonConverter>();
            
            RegisterAppStart<BravarexViewModel>();
        }

        /// <summary>
        /// Starts the router first, then the auto updater under the same toggle that created it,
        /// then sockets. Injector start is queued on the thread and skipped if the app was disposed
        /// before it runs.
        /// </summary>
        public void Start()
        {
            Mvx.IoCProvider.Resolve<IBravarexRouter>().Start();


            if (FeatureToggles.Current.UpdateManagerEnabled)
            {
                autoUpdate.Start();
            }

            socketManager.Start();

            thread.Schedule(() =>
            {
                if (disposed)
                {
                    return;
                }

                // Leaves one queued thread task and then it's done.
                Do.Assert(supportInjectors is not null, "SupportInjectors not constructed");
                supportInjectors.Start();
            });
        }

        /// <summary>
        /// Cancelling the token stops a pending product-registration check. The replay is flushed
        /// before topology and support are suspended on the thread.
        /// </summary>
        public void Suspend()
        {
            productRegistrationTokenSource.Cancel();
            socketManager?.Suspend();
            Mvx.IoCProvider.Resolve<IReplayFileWriter>().Flush();


            thread.Execute(() =>
            {
                topologyNetwork?.Suspend();
                support?.Suspend();
            });
        }

        /// <summary>
        /// Resumes sockets first, then topology and support on the thread, followed by a refresh of
        /// the device injectors.
        /// </summary>
        public void Resume()
        {
            socketManager?.Resume();
            thread.Execute(() =>
            {
                topologyNetwork?.Resume();
                support?.Resume();
                supportInjectors?.Refresh(true, true);
            });
        }

        /// <summary>
        /// Always logs the exception and flushes the replay. It is sent to the crash reporter only
        /// when SendCrashReports is true in the current store state, and a failure while reporting
        /// is logged and swallowed.
        /// </summary>
        public void ReportException(Exception ex)
        {
            logger.AppLog.Write("Unhandled Exception" , ex);
            
            // Log this to the replay
            Mvx.IoCProvider.Resolve<IReplayFileWriter>().Flush();
            
            if (store.GetState().Settings.SendCrashReports)
            {
                try
                {
                    crashReport.ReportException(ex);
                }
                catch (Exception exIgnore)
                {
                    logger
                        .AppLog.With(nameof(App), "ReportException")
                        .Write("Failed to report exception to Vendor", exIgnore);
                }
            }
        }

        /// <summary>
        /// Writes straight to the app log with no context tag.
        /// </summary>
        public void Log(string message)
        {
            logger.AppLog.Write(message);
        }

        /// <summary>
        /// The room cache is registered as a singleton and later subscribed to both the store and
        /// the house.
        /// </summary>
        private void ConstructRoomsManagerAndWatchers(IWatchableThread watchableThread, meldaTo.ILog log, global::Core.Common.Notifications.INotificationManager notificationManager, ILocalisedTextProvider textProvider)
        {
            roomCache = new StandardRoomCache(watchableThread);
            Mvx.IoCProvider.RegisterSingleton<IStandardRoomCache>(roomCache);

            // The store is resolved each time a room is made, not now, because the store is built
            // later in the constructor. It must therefore be registered before the first room is
            // created.
            Func<IStandardRoom, Room> NewRoom = stdRoom => new Room(
                            stdRoom,
                            log,
                            watchableThread,
                            Mvx.IoCProvider.Resolve<IStore<AppState>>()
                        );  
            
            // The toggle controls whether the first room is auto-selected when the current room is
            // empty.
            roomsManager = new RoomsManager(NewRoom, watchableThread, log, roomCache, notificationManager, textProvider, FeatureToggles.Current.ShouldAutoSelectFirstRoomIfCurrentIsEmpty);
        }

        private void ConstructPinsManager(IWatchableThread thread, ILocalisedTextProvider textProvider, global::Core.Common.Notifications.INotificationManager notificationManager, meldaTo.ILog log)
        {
            pinsManager = new PinsManager(thread, textProvider, notificationManager, log, null);
            Mvx.IoCProvider.RegisterSingleton<IPinsManager>(pinsManager);
        }

        private void ConstructQueueManager(IWatchableThread thread, meldaTo.ILog log)
        {
            // The queue manager gets a factory that gives each room its own music watcher using
            // the app log.
            Func<IStandardRoom, IDisposableStandardRoomWatcherMusic> NewRoomWatcher =
                stdRoom => new StandardRoomWatcherMusic(stdRoom, log);

            queueManager = new QueueManager(NewRoomWatcher, thread, log);
            Mvx.IoCProvider.RegisterSingleton<IQueueManager>(queueManager);
        }

        /// <summary>
        /// Settings are created and registered first, then a missing InstallId is filled with a new
        /// GUID, so every later reader gets a non-empty id. Secure settings come from the platform
        /// factory, which wraps these settings.
        /// </summary>
        private void ConstructSettings(IFileSystem fileSystem, meldaTo.ILog log, Task<IKeyPair> keyPairTask, Func<evtaFen.ISettings, evtaFen.ISecureSettings> secureSettingsFactory)
        {
            settings = new Settings.Application.BravarexSettings(fileSystem, log, keyPairTask);
            Mvx.IoCProvider.RegisterSingleton<evtaFen.ISettings>(settings);

            if (String.IsNullOrEmpty(settings.Application.InstallId))
            {
                settings.Application.InstallId = Guid.NewGuid().ToString();
            }

            settingsManager = new SettingsManager();
            Mvx.IoCProvider.RegisterSingleton<ISettingsManager>(settingsManager);

            var secureSettings = secureSettingsFactory(settings);
            Mvx.IoCProvider.RegisterSingleton(secureSettings);
        }

        /// <summary>
        /// Non-stable qualities keep the default ticket and device-log endpoints, while Stable1 and
        /// Stable2 switch both to the secure production ones. The ticket factory gathers the logs
        /// when each ticket is created.
        /// </summary>
        private void ConstructTorneLio(
            IFrameworkRuntime frameworkRuntime,
            INetworkInfo networkInfo,
            Logger logger,
            Settings.Application.BravarexSettings settings)
        {
            var ticketEndpoint = new TicketEndpoint(frameworkRuntime, "http://www-sys.vendor.example/api/ticket-requests");

            if (quality == EReleaseQuality.Stable1 || quality == EReleaseQuality.Stable2)
            {
                dsTicketEndpoint = "https://www.vendor.example/api/device-logs";
                ticketEndpoint = new TicketEndpoint(frameworkRuntime, "https://www.vendor.example/api/ticket-requests");
            }

            // Each log is added only when non-empty. For example, with an empty net log and
            // non-empty app, settings and replay texts, the dictionary holds the keys app,
            // settings and replay.
            Func<ETicketType, string, string, string, string, Ticket> newTicket = (type, forename, surname, email, comment) =>
            {
                var logs = new Dictionary<string, string>();

                var netLog = logger.NetLogText;
                if (!String.IsNullOrEmpty(netLog))
                {
                    logs.Add("ohnet", netLog);
                }

                var appLog = logger.AppLogText;
                if (!String.IsNullOrEmpty(appLog))
                {
                    logs.Add("app", appLog);
                }

                var settingsText = settings.ToJson;
                if (!String.IsNullOrEmpty(settingsText))
                {
                    logs.Add("settings", settingsText);
                }

                // The replay writer is resolved when a ticket is made. It is registered later, in
                // ConstructAndConfigureStore.
                var replayText = Mvx.IoCProvider.Resolve<IReplayFileWriter>().GetText();
                if (!String.IsNullOrEmpty(replayText))
                {
                    logs.Add("replay", replayText);
                }
                
                return new Ticket(
                    settings.Application.InstallId,
                    forename,
                    surname,
                    email,
                    comment,
                    product,
                    version,
                    quality,
                    type,
                    logs,
                    networkInfo, systemInfo, frameworkRuntime);
            };

            // Used only as a store middleware, added at the end of the middleware list.
            torneLioMiddleware = new TorneLioMiddleware(newTicket, ticketEndpoint);
        }

        /// <summary>
        /// The beta flag comes from the persisted state, because the store does not exist yet. The
        /// cloud association manager is not registered in IoC and is passed on directly.
        /// </summary>
        private void ConstructAccountAndCloudAssociationManager(IWatchableThread thread, meldaTo.ILog log, bool useBetaLinnEndpoints)
        {
            accountManager = new AccountManager(thread, httpClientFactory, log, crashReport, useBetaLinnEndpoints);
            Mvx.IoCProvider.RegisterSingleton<IAccountManager>(accountManager);

            cloudAssociationsManager = new CloudAssociationsManager(httpClientFactory, log, useBetaLinnEndpoints);
        }

        /// <summary>
        /// Order matters: replay writer, middleware chain, store from the pending state,
        /// diagnostics, replay and persistence subscriptions, IoC registrations, router and
        /// navigation. PrepareForStartup is dispatched last, once all of these are attached.
        /// </summary>
        private IStore<AppState> ConstructAndConfigureStore(
            IFileSystem fileSystem,
            meldaTo.ILog log,
            Settings.Application.BravarexSettings settings,
            IUpdatableNowPlayingManager nowPlayingManager,
            global::Core.Common.Notifications.INotificationManager notificationManager)
        {
            // Created before the store and registered at once, because tickets and crash reports
            // read the replay text.
            replayWriter = new ReplayFileWriter(fileSystem, appRoot, dataRoot, log,
                FeatureToggles.Current.StatePersistanceEnabled);

            Mvx.IoCProvider.RegisterSingleton(replayWriter);

            //client middleware
            List<Middleware<AppState>> middlewares = AppMiddleware
                .Create(
                    thread,
                    log,
                    roomsManager,
                    dsTicketEndpoint,
                    notificationManager,
                    queueManager,
                    settingsManager,
                    accountManager,
                    cloudAssociationsManager,
                    nowPlayingManager);

            // torneLioMiddleware is placed after the AppMiddleware list, so it sees each
            // action after those middlewares in the chain.
            if (torneLioMiddleware is not null)
            {
                middlewares.Add(torneLioMiddleware.Dispatch);
            }

            // Computed from the persisted state before the store starts dispatching.
            appUpdated = HasAppUpdated();

            // The reducer receives the product, version, quality and OS strings. The initial state
            // is the persisted pending state.
            var store = new Redux.Store<AppState>(
                new Reducer<AppState>(AppReducer.Create(settings, log, product, version.ToString(),
                        quality.ToString(), systemInfo.OSVersionString, systemInfo.XamarinVersionString)
                    .RootReducer),
                statePersistance.PendingState,
                middlewares.ToArray());

            if (FeatureToggles.Current.StoreDiagnosticsEnabled)
            {
                storeDiagnostics = new StoreDiagnostics(store, log);
            }

            replayFileManager = new ReplayFileManager(store, replayWriter);

            // Persistence subscribes after the replay manager, so both observe PrepareForStartup
            // and every later action.
            statePersistance.Subscribe(store);

            Mvx.IoCProvider.RegisterSingleton<IStore<AppState>>(store);

            // Registered under both the generic and the non-generic interfaces so that either
            // lookup finds the same store.
            Mvx.IoCProvider.RegisterSingleton<IStore>(store);
            Mvx.IoCProvider.RegisterSingleton<IBravarexRouter>(new BravarexRouter(store));
            
            navigationService = new NavigationService(store);
            Mvx.IoCProvider.RegisterSingleton(navigationService);

            // Dispatched only after the subscribers and registrations above are in place, so each
            // of them sees this first action.
            store.Dispatch(new global::Core.Common.Redux.PrepareForStartup());
            
            return store;
        }

        /// <summary>
        /// Compares the persisted About.Version with the running version. Missing state, settings,
        /// about data or version returns false. Persisted 2.0 running as 2.1 returns true, and the
        /// same string returns false.
        /// </summary>
        private bool HasAppUpdated()
        {
            var hasStoredToPersistence = statePersistance?.PendingState?.Settings?.About?.Version is not null;
            if (hasStoredToPersistence)
            {
                var previouslyUsedVersion = statePersistance!.PendingState!.Settings!.About!.Version;
                var applicationInstalledVersion = version.ToString();
                return previouslyUsedVersion != applicationInstalledVersion;
            }
            // Default
            return false;
        }

        /// <summary>
        /// The accepted update qualities always include Stable1 and add Stable2 only when running
        /// Stable2. So Stable2 gives Stable1|Stable2, while any other quality gives Stable1 alone.
        /// </summary>
        private void ConstructUpdateManager(IFrameworkRuntime frameworkRuntime, IHttpUtility httpUtility)
        {
            var safeQuality = EReleaseQuality.Stable1;
            if (quality == EReleaseQuality.Stable2)
            {
                safeQuality |= EReleaseQuality.Stable2;
            }

            autoUpdate = new ohAutoUpdate.AutoUpdate(
                fileSystem,
                logger.AppLog,
                systemInfo,
                frameworkRuntime,
                httpUtility,
                quality,
                version,
                product,
                ohAutoUpdate.AutoUpdate.DefaultFeedLocation(product),
                safeQuality);

            appUpdateManager = new AppUpdateManager(autoUpdate);
        }

        /// <summary>
        /// Sentry is initialised only when both the toggle and enableSentry are set, with its own
        /// app-domain and unobserved-task capture switched off. The crash reporter object is always
        /// created and registered. It gets the Sentry service whenever the toggle is on.
        /// </summary>
        private void ConfigureCrashReporting(
            INetworkInfo networkInfo,
            IExceptionFormatter exceptionFormatter,
            ICryptographyUtilities cryptographyUtility,
            IFrameworkRuntime frameworkRuntime, 
            Settings.Application.BravarexSettings settings,
            Logger logger,
            IHttpClientFactory httpClientFactory,
            bool enableSentry = true
            )
        {
            
            if (FeatureToggles.Current.CrashReportingEnabled)
            {
                if (enableSentry)
                {
                    Sentry.SentrySdk.Init(options =>
                    {
                        options.Dsn = sentryDsn;
                        options.Debug = false;
                        options.AutoSessionTracking = true;
                        options.IsGlobalModeEnabled = true;
                        options.TracesSampleRate = 1.0;
                        options.CaptureFailedRequests = false;
                        options.DisableAppDomainUnhandledExceptionCapture();
                        options.DisableUnobservedTaskExceptionCapture();
                    }); 
                }
            }

            // The display name joins forename and surname with one space, so two empty names give
            // a single space.
            crashReport = new linnCrashReport.CrashReport(
                settings.Application.InstallId,
                settings.Application.Email,
                settings.Application.Forename + " " + settings.Application.Surname,
                product, version.ToString(), settings.Application,
                logger.AppLog, () => logger.AppLogText, quality, networkInfo, systemInfo, fileSystem, exceptionFormatter, cryptographyUtility, frameworkRuntime);

            // The additional logs are read lazily, so each crash report carries the current logs
            // rather than the ones from startup; the replay writer is made with the store, after this.
            crashReport.AdditionalLogs = () =>
            {
                // The ohNet, settings and replay keys are always present, even when their text is
                // empty.
                return new Dictionary<string, string>
                {
                    {"ohNet", logger.NetLogText},
                    {"settings", settings.ToJson},
                    {"replay",  replayWriter.GetText()}
                };
            };

            if(FeatureToggles.Current.CrashReportingEnabled) crashReport.AddSentryService();

            Mvx.IoCProvider.RegisterSingleton<linnCrashReport.Interfaces.ICrashReport>(crashReport);
        }

        /// <summary>
        /// Subscriptions are queued on the thread and skipped if the app is disposed before the
        /// callback runs. This is why the constructor can call it before all managers are fully
        /// used.
        /// </summary>
        private void SubscribeManagersToStore(IWatchableThread thread, IStore<AppState> store)
        {
            this.thread.Schedule(() =>
            {
                if (!disposed)
                {
                    // Subscribe to the stores
                    roomCache.SubscribeToStore(store);
                    pinsManager.Subscribe(store);
                    queueManager.Subscribe(store);
                    settingsManager.Subscribe(store);
                    accountManager.Subscribe(store);
                    imageLoadingManager.Subscribe(store);
                    radioPresetsManager.Subscribe(store);
                }
            });
        }

        /// <summary>
        /// Support is created synchronously on the thread, then the topology chain, house and media
        /// are built over it. The cloud association watcher needs socketManager, and the house
        /// hookups are queued on the thread.
        /// </summary>
        private void ConstructAndConfigureFramework(Func<IBravarexSupport> injectSupportFunc, StandardRoomCache stdRoomCache, ITrackingManager trackingManager, Logger logger, IAccountManager accountManager,
            ICloudAssociationsManager cloudAssociationsManager, IObservable<EventPattern<ConnectivityChangedEventArgs>> networkChanged, PinsManager pinsManager)
        {
            thread.Execute(() =>
            {
                support = injectSupportFunc is null
                    ? (IBravarexSupport)new SupportApp(thread, logger, fileSystem, appRoot, dataRoot, version, systemInfo,
                        httpFrameworkFactory, httpWatchdogFactory, trackingManager, networkChanged)
                    : injectSupportFunc();
            });
            
            // The support object also serves as the log for every topology layer.
            var log = support;

            topologyNetwork = new TopologyNetwork(support, kMaxCacheEntries, log);
            topology1 = new Topology1(topologyNetwork, log);
            topology2 = new Topology2(topology1, log);
            topology3 = new Topology3(topology2, log);
            topology4 = new Topology4(topology3, log);
            topology5 = new Topology5(topology4, log);
            topology6 = new Topology6(topology5, log);
            
            // The house takes its rooms from the outermost layer, topology6.
            house = new StandardHouse(topologyNetwork, topology6.Rooms, log);
            media = new StandardMedia(topologyNetwork, log);

            cloudAssociationsWatcher = new Account.Watchers.CloudAssociationListWatcher(
                topology1,
                httpClientFactory,
                accountManager.JalleNexAuthentication,
                logger.AppLog,
                cloudAssociationsManager,
                socketManager);

            // Queued so that the room cache, the browse manager and the pins manager start
            // watching the house only after this constructor step has finished.
            thread.Schedule(() =>
            {
                stdRoomCache.SubscribeToHouse(house);
                browseManager.WatchStandardHouseAndMedia(house, media);
                pinsManager.WatchHouse(stdRoomCache.RoomsList);
            });
        }

        /// <summary>
        /// Chooses the debug feed location unless the quality is Stable1 or Stable2. The manager is
        /// created on the thread only if the app is not yet disposed, and it is then owned by
        /// disposables.
        /// </summary>
        private void ConstructNewsFeedManager(IWatchableThread thread, meldaTo.ILog log, IHttpClientFactory httpClientFactory)
        {
            thread.Schedule(() =>
            {
                if (!disposed)
                {
                    var feedLocation = NewsfeedEndpoint.DefaultFeedLocationDebug(product);
                    if (quality == EReleaseQuality.Stable2 || quality == EReleaseQuality.Stable1)
                    {
                        feedLocation = NewsfeedEndpoint.DefaultFeedLocationRelease(product);
                    }

                    var newsfeedManager =
                        new NewsfeedManager(
                            this.thread, 
                            house, 
                            systemInfo, 
                            new NewsfeedEndpoint(feedLocation, httpClientFactory),
                            log);

                    disposables.Add(newsfeedManager);
                }
            });
        }
        
        /// <summary>
        /// Creates the shared instance at most once, so the configuration and update backends reuse
        /// it. It registers with supportInjectors as a watcher for all devices, and Dispose undoes
        /// that registration.
        /// </summary>
        private void EnsureTopologyVolkanoExists()
        {
            // Another Core support for devices that care about Device Configuration and Updates.
            if (topologyVolkano is null)
            {
                Do.Assert(support is not null, "Support requires to be initialised (which in turn inits ohNet) before this is called");
                Do.Assert(topologyNetwork is not null, "Network requires to be initialised before this is called");

                // The network topology is passed for both of the last two constructor arguments.
                topologyVolkano = new TopologyVolkano(logger.AppLog, topologyNetwork, topologyNetwork);
                supportInjectors.AddInjectorAllWatcher(topologyVolkano);
            }
        }
    }
}
