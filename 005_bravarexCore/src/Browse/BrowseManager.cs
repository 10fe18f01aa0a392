/*
 * Keeps the app's list of media endpoints in the Redux store in step with discovery, and handles
 * streaming-service login and OAuth for the rest of the app. The endpoint kinds are media servers,
 * streaming services, cloud playlists and a Spotify Connect entry. The watchers built in the
 * constructor report endpoints through MediaEndpointAdded and MediaEndpointRemoved. Those two
 * methods keep three dictionaries in step, dispatch store actions and register endpoints with the
 * playlist manager. The watchers get no data until WatchStandardHouseAndMedia attaches them to the
 * house and media collections, and Dispose detaches them before disposing them. Login calls find a
 * service by id through the streaming-service watcher; if none is found they log and return an
 * empty or completed result, except credential verification, which goes to the household login
 * manager.
 */
using System.Threading.Tasks;
using Airable;
using bravarex.Core.Browse.Spotify;
using bravarex.Core.Browse.Store;
using bravarex.Core.Browse.Store.Watchers;
using bravarex.Core.Browse.Watchers;
using bravarex.Core.Settings.Application;
using bravarex.Core.Settings.Store;
using bravarex.Core.Support.Analytics;
using evtaFen;
using MvvmCross;
using meldaTo;
using CyreTro.Os;
using CyreTro.Os.App;
using CyreTro.Os.App.HttpClients;
using Redux;
using StreamingService;
using StreamingService.Airable;
using StreamingService.OAuth;
using System;
using System.Collections.Generic;

using IAction               = Redux.IAction;
using IStore                = Redux.IStore<bravarex.Core.AppState>;
using FormaterFn            = System.Func<uint, uint, uint, string>;

namespace bravarex.Core.Browse
{
    internal class BrowseManager : IBrowseManager, IDisposable
    {
        private const string kMediaServerModelStatKey       = "MediaServerModel";
        private const string kMediaServerManufacturerStatKey = "MediaServerManufacturer";

        private const uint kModerationTimeout               = 30 * 1000; // 30s - Initial media endpoint discovery is complete, wait N seconds for other endpoints to be added once we know the room for it. Else we'll show junk

        private readonly ILog                               log;
        private readonly IStore                             store;
        private readonly IWatchableThread                   thread;

        private readonly AirableHttpClient                  airableApiV2;

        private readonly IHttpClientFactory                 httpClientFactory;
        /// <summary>
        /// Turns each proxy reported by a watcher into the IMediaEndpoint whose id, name, type,
        /// subtype and artwork are dispatched to the store.
        /// </summary>
        private readonly Func<IProxyMediaEndpoint, IMediaEndpoint> mediaEndpointFactory;
        /// <summary>
        /// Maps each added proxy object to the id of the endpoint built from it, so the removal
        /// path reads the endpoint id from here rather than from the proxy.
        /// </summary>
        private readonly Dictionary<IProxyMediaEndpoint, string> idLookup;
        private readonly Dictionary<string, IMediaEndpoint> mediaEndpointCache;
        private readonly MediaServerWatcher                 mediaServerWatcher;
        private readonly StreamingServiceWatcher            streamingServiceWatcher;
        private readonly HouseStreamingServicesLoginManager houseStreamingServiceLoginManager;
        private readonly CloudPlaylistsWatcher              cloudPlaylistsWatcher;
        private readonly IModerator                         moderator;
        private readonly IMediaEndpointPlaylistManager      playlistManager;
        /// <summary>
        /// Proxies keyed by their own Id; MediaEndpoint(id) answers from this dictionary.
        /// </summary>
        private readonly Dictionary<string, IProxyMediaEndpoint> proxyMediaEndponts;
        private readonly OAuthTokenRegistry                 tokenRegistry;
        private readonly OAuthFactory                       oAuthFactory;
        private readonly LinkToManager                      linkToManager;

        /// <summary>
        /// Set by WatchStandardHouseAndMedia and null until then, which Dispose allows for with
        /// null-conditional calls.
        /// </summary>
        private IStandardHouse? standardHouse;
        private IStandardMedia? standardMedia;

        public BrowseManager(IStore store, IWatchableThread thread, Func<IProxyMediaEndpoint, IMediaEndpoint> mediaEndpointFactory, ILog log, IHttpClientFactory httpClientFactory,
                            IMediaEndpointFavouritesManager favouritesManager, IMediaEndpointPlaylistManager playlistManager, Airable.V2.AirableDeviceDescription airableDeviceDescriptionV2,
                            uint moderationTimeout = kModerationTimeout, bool includeSpotify = true, AirableHttpClient? debugAirableAPI = null)
        {
            this.log                        = log;
            this.store                      = store;
            this.thread                     = thread;
            this.playlistManager            = playlistManager;
            this.httpClientFactory          = httpClientFactory;
            this.mediaEndpointFactory       = mediaEndpointFactory;

            ILocalisedTextProvider locPro   = Mvx.IoCProvider.Resolve<ILocalisedTextProvider>();

            linkToManager                   = new LinkToManager(log, Mvx.IoCProvider.Resolve<bravarex.Core.Navigation.INavigationService>(), this, new TagManager(), thread, locPro);

            // Media Browsing

            moderator                       = new ModeratorWaitUntilQuiet(moderationTimeout, OnModeratorTimeout);

            // OAuth

            tokenRegistry   = new OAuthTokenRegistry(new OAuthTokenSecureStorage(Mvx.IoCProvider.Resolve<ISecureSettings>()), this.log);
            // Single-user OAuth factory backed by the token registry, populated with services here
            // before it is passed to the streaming-service watcher and the login manager below.
            oAuthFactory    = new OAuthFactory(this.log, thread, tokenRegistry, isMultiUser: false);
            oAuthFactory.PopulateWithServices(httpClientFactory, this.log);

            idLookup                        = new Dictionary<IProxyMediaEndpoint, string>();
            mediaEndpointCache              = new Dictionary<string, IMediaEndpoint>();
            proxyMediaEndponts              = new Dictionary<string, IProxyMediaEndpoint>();
            // The same add and remove callbacks are passed to the media-server, streaming-service
            // and cloud-playlist watchers, so every endpoint kind ends up in the same dictionaries
            // and store actions.
            mediaServerWatcher              = new MediaServerWatcher(MediaEndpointAdded, MediaEndpointRemoved);

            AppState            state       = store.GetState();
            SettingsState       settings    = state.Settings;
            // Missing settings or About data fall back to fixed name and version strings, which go
            // into the V1 Airable device description below.
            string              appName     = settings?.About?.Title ?? "Harbour";
            string              appVersion  = settings?.About?.Version ?? "1.0.0";
            // The null-forgiving cast throws NullReferenceException if the registered ISettings is
            // not IBravarexSettings.
            string              installId   = (Mvx.IoCProvider.Resolve<evtaFen.ISettings>() as IBravarexSettings)!.Application.InstallId;

            // When a debug client is supplied, it replaces the production V2 client here and also
            // every V1 client the factory below creates.
            airableApiV2                    = debugAirableAPI ?? AirableRestApiFactory.CreateDeezerProductionApiV2(log, httpClientFactory, airableDeviceDescriptionV2);

            Airable.V1.AirableDeviceDescription deviceDescription = new Airable.V1.AirableDeviceDescription(installId, appName, appVersion, new string[] { locPro.Language });
            // Builds one V1 API per device id and copies name, version and locale from
            // deviceDescription, so the installId-based description only serves as the template
            // for this factory.
            AirableApiFactory airableApiFactory = new AirableApiFactory(deviceId =>
            {
                Airable.V1.AirableDeviceDescription description = new Airable.V1.AirableDeviceDescription(deviceId, deviceDescription.DeviceName, deviceDescription.DeviceSoftwareVersion, deviceDescription.Locale);
                return debugAirableAPI ?? AirableRestApiFactory.CreateProductionApi(this.log, httpClientFactory, description);
            });

            streamingServiceWatcher         = new StreamingServiceWatcher(thread, store, httpClientFactory, log, locPro, playlistManager, favouritesManager, oAuthFactory, airableApiV2, airableApiFactory, MediaEndpointAdded, MediaEndpointRemoved);
            houseStreamingServiceLoginManager = new HouseStreamingServicesLoginManager(thread, this.log, locPro, oAuthFactory, airableApiV2, airableApiFactory, this.httpClientFactory);
            cloudPlaylistsWatcher           = new CloudPlaylistsWatcher(this.log, thread, httpClientFactory, playlistManager, MediaEndpointAdded, MediaEndpointRemoved);

            // Spotify Connect is added at once, without a watcher; callers pass includeSpotify
            // false to leave it out.
            if (includeSpotify)
            {
                InitSpotifyConnect();
            }
        }

        /// <summary>
        /// Registers a SpotifyMediaEndpoint through the same MediaEndpointAdded path that
        /// discovered endpoints use.
        /// </summary>
        private void InitSpotifyConnect()
        {
            var spotify = new SpotifyMediaEndpoint();
            MediaEndpointAdded(spotify);
        }

        public ILinkToManager LinkToManager => linkToManager;
        /// <summary>
        /// Returns null for a null or empty id and for any id that is not currently added.
        /// </summary>
        public IProxyMediaEndpoint? MediaEndpoint(string? mediaEndpointId)
        {
            if (string.IsNullOrEmpty(mediaEndpointId))
            {
                return null;
            }

            if (proxyMediaEndponts.ContainsKey(mediaEndpointId))
            {
                return proxyMediaEndponts[mediaEndpointId];
            }

            return null;
        }
        
        /// <summary>
        /// Called by the watchers and by InitSpotifyConnect when an endpoint appears. Dictionary
        /// indexers are used, so adding the same ids again overwrites entries instead of throwing.
        /// </summary>
        public void MediaEndpointAdded(IProxyMediaEndpoint item)
        {
            proxyMediaEndponts[item.Id]= item;
            LogEndpointInformation(item);

            IMediaEndpoint endpoint     = mediaEndpointFactory(item);

            idLookup[item]              = endpoint.Id;
            mediaEndpointCache[endpoint.Id] = endpoint;
            log.Write("MediaEndpointAdded {0} {1} {2} {3} {4}", mediaEndpointCache.Count - 1, endpoint.Id, endpoint.Name, endpoint.Type, endpoint.SubType, endpoint.Artwork);

            // The index is the endpoint's position after insertion: with two endpoints already
            // cached, adding a new id makes Count 3 and the index 2.
            Dispatch(new MediaEndpointAdd(mediaEndpointCache.Count - 1, endpoint.Id, endpoint.Name, endpoint.Type, endpoint.SubType, endpoint.Artwork, item.SupportsList(), item.SupportsSearch(), item.SupportsTabs()));

            playlistManager.Register(item);

            // Device endpoints also get a ConfiguredMediaEndpointAdd action, which is the list the
            // browse router follows.
            if (item.IsDevice())
            {
                Dispatch(new ConfiguredMediaEndpointAdd(endpoint.Id));
            }
        }

        /// <summary>
        /// The proxy must have been added before: the idLookup indexer throws KeyNotFoundException
        /// for a proxy it does not hold.
        /// </summary>
        public void MediaEndpointRemoved(IProxyMediaEndpoint item)
        {
            proxyMediaEndponts.Remove(item.Id);

            string id = idLookup[item];
            mediaEndpointCache.Remove(id);
            idLookup.Remove(item);
            log.Write("MediaEndpointRemoved {0}", id);

            if (playlistManager.IsRegistered(item))
            {
                playlistManager.UnRegister(item);
            }

            // For devices, the configured entry is removed and the id is blacklisted, both before
            // the general MediaEndpointRemove action is dispatched.
            if (item.IsDevice())
            {
                Dispatch(new ConfiguredMediaEndpointRemove(id));
                Dispatch(new BrowseAddBlacklistedEndpoint(id));
            }

            Dispatch(new MediaEndpointRemove(id));
        }

        /// <summary>
        /// Each reported server signals the moderator, which was built with the configured timeout
        /// and OnModeratorTimeout as its callback.
        /// </summary>
        public void OnServerReported()
        {
            moderator.Signal();
        }

        public virtual Task<bool> AnyDeviceCanLoginToService(string serviceId)
        {
            return houseStreamingServiceLoginManager.AnyDeviceCanLoginToService(serviceId);
        }

        public virtual Task<bool> AnyDeviceSupportsOAuth(string serviceId)
        {
            return houseStreamingServiceLoginManager.AnyDeviceSupportsOAuth(serviceId);
        }

        public virtual Task<bool> AnyDeviceDoesNotSupportOAuth(string serviceId)
        {
            return houseStreamingServiceLoginManager.AnyDeviceDoesNotSupportOAuth(serviceId);
        }

        /// <summary>
        /// For deezer.com the answer comes from the service's combined state, where Available means
        /// logged in. Any other id is checked against the token registry on the watchable thread,
        /// and an exception from that check faults the returned task.
        /// </summary>
        public Task<bool> IsServiceLoggedInWithOAuth(string serviceId)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

            if (serviceId == "deezer.com")
            {
                // We need to check the oauth2 login node for this.
                using IDisposable x = streamingServiceWatcher.GetServiceById("deezer.com")!.CombinedState.Subscribe(s =>
                {
                    // The subscription is disposed at the end of the enclosing block, so only a
                    // state delivered while subscribed completes the task.
                    tcs.SetResult(s.State == EStreamingServiceState.Available);
                });
            }
            else
            {
                thread.Schedule(() =>
                {
                    try
                    {
                        tcs.TrySetResult(tokenRegistry.IsServiceLoggedIn(serviceId));
                    }
                    catch (Exception e)
                    {
                        tcs.TrySetException(e);
                    }
                });
            }

            return tcs.Task;
        }

        /// <summary>
        /// Reads SupportsUsernamePasswordLogin by subscribing and disposing at once. A true
        /// delivered during Subscribe picks a username and password relogin. Otherwise, including
        /// when nothing is delivered, the OAuth token is force-refreshed. Unknown ids are logged
        /// and give a completed task.
        /// </summary>
        public Task ReloginSelectedRoom(string serviceId)
        {
            IStreamingService? stremingService = streamingServiceWatcher.GetServiceById(serviceId);

            if (stremingService is not null)
            {
                bool supportsUsernamePasswordLogin = false;
                using (IDisposable subscription = stremingService.SupportsUsernamePasswordLogin.Subscribe(x => supportsUsernamePasswordLogin = x))
                {
                    return supportsUsernamePasswordLogin ? stremingService.UsernamePasswordHandler.Relogin() : stremingService.OAuthHandler.ForceRefreshToken();
                }
            }
            else
            {
                log.With("BrowseManager", "ReloginSelectedRoom").Write("Failed to find service with the given Id");
            }

            return Task.CompletedTask;
        }

        public Task LoginSelectedRoom(string serviceId, string username, string password)
        {
            IStreamingService? stremingService = streamingServiceWatcher.GetServiceById(serviceId);

            if (stremingService is not null)
            {
                // Runs on the watchable thread with verifyFirst: true.
                return thread.ScheduleTask(() => stremingService.UsernamePasswordHandler.Login(username, password, verifyFirst: true));
            }
            else
            {
                log.With("BrowseManager", "Login").Write("Failed to find service with the given Id");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// LoginFullHouse will only attempt to login services that aren't previously logged in.
        /// </summary>
        /// <param name="serviceId"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public Task LoginFullHouse(string serviceId, string username, string password)
        {
            return houseStreamingServiceLoginManager.Login(serviceId, username, password);
        }

        /// <summary>
        /// LoginFullHouseOverwrite will attempt to login all devices that support the service.
        /// This action does _NOT_ take into account the current host machine's login state when deciding what household devices to login to.
        /// </summary>
        /// <param name="serviceId"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public Task LoginFullHouseOverwrite(string serviceId, string username, string password)
        {
            return houseStreamingServiceLoginManager.LoginOverwrite(serviceId, username, password);
        }

        /// <summary>
        /// Unlike the other per-service calls, an id the streaming-service watcher does not know is
        /// not logged as a failure; verification goes to the household login manager instead.
        /// </summary>
        public Task<bool> VerifyStreamingServiceCredentials(string serviceId, string username, string password)
        {
            IStreamingService? stremingService = streamingServiceWatcher.GetServiceById(serviceId);
            if (stremingService is not null)
            {
                return stremingService.UsernamePasswordHandler.Verify(username, password);
            }
            else
            {
                return houseStreamingServiceLoginManager.VerifyCredentials(serviceId, username, password);
            }
        }

        public void Logout(string serviceId)
        {
            IStreamingService? stremingService = streamingServiceWatcher.GetServiceById(serviceId);
            if (stremingService is not null)
            {
                stremingService.Logout();
            }
            else
            {
                log.With("BrowseManager", "Logout").Write("Failed to find service with given Id");
            }
        }

        /// <summary>
        /// Unknown ids give an empty string rather than a faulted task.
        /// </summary>
        public Task<string> GetOAuthLoginUriFor(string serviceId)
        {
            IStreamingService? stremingService = streamingServiceWatcher.GetServiceById(serviceId);
            if (stremingService is not null)
            {
                return stremingService.OAuthHandler.GetLoginUrl();
            }
            else
            {
                log.With("BrowseManager", "GetOAuthLoginUriFor").Write("Failed to find service with given id.");
                return Task.FromResult(string.Empty);
            }
        }

        /// <summary>
        /// Returns only the Success flag of the parse; unknown ids give false.
        /// </summary>
        public bool TryParseRedirectUriFor(string serviceId, Uri uri)
        {
            IStreamingService? stremingService = streamingServiceWatcher.GetServiceById(serviceId);
            if (stremingService is not null)
            {
                return stremingService.OAuthHandler.TryParseRedirectUrl(uri).Success;
            }
            else
            {
                log.With("BrowseManager", "TryParseRedirectUriFor").Write("Failed to find service with given id.");
                return false;
            }
        }   

        /// <summary>
        /// Attaching the watchers starts endpoint discovery and household login tracking. Calling
        /// this again replaces the stored references, so Dispose only detaches from the last house
        /// and media passed in.
        /// </summary>
        public void WatchStandardHouseAndMedia(IStandardHouse house, IStandardMedia media)
        {
            standardMedia   = media;
            standardMedia!.MusicEndpoints.AddWatcher(mediaServerWatcher);

            standardHouse   = house;
            standardHouse!.Rooms.AddWatcher(streamingServiceWatcher);
            standardHouse!.RoomsAll.AddWatcher(houseStreamingServiceLoginManager);
        }

        internal void OnModeratorTimeout()
        {
            Dispatch(new BrowseDiscoveryModeratorFired());
        }

        private void Dispatch(IAction action)
        {
            store.Dispatch(action);
        }

        /// <summary>
        /// Sends an analytics TrackEvent only for endpoints with a model name. With ModelName "X"
        /// and ModelInfo "Y" the value is "X - Y", with only "X" it is "X", and with no model name
        /// nothing is sent.
        /// </summary>
        private void LogEndpointInformation(IProxyMediaEndpoint endpoint)
        {
            string  modelName       = endpoint.ModelName ?? "";
            bool    hasModelName    = !String.IsNullOrEmpty(modelName);

            string  modelInfo       = endpoint.ModelInfo ?? "";
            bool    hasModelInfo    = !String.IsNullOrEmpty(modelInfo);

            if (!hasModelName)
            {
                return;
            }

            string modelLog = hasModelInfo ? $"{modelName} - {modelInfo}" : modelName;

            Dictionary<string, string> mediaAttributes   = new Dictionary<string, string>()
            {
                {kMediaServerModelStatKey, modelLog}
            };

            store.Dispatch(new TrackEvent("Browse", mediaAttributes));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Removes the watchers from the house and media collections before the watcher objects are
        /// disposed; the null-conditional calls cover the case where WatchStandardHouseAndMedia
        /// never ran.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                airableApiV2.Dispose();
                linkToManager.Dispose();

                standardMedia?.MusicEndpoints.RemoveWatcher(mediaServerWatcher);
                standardHouse?.Rooms.RemoveWatcher(streamingServiceWatcher);
                standardHouse?.RoomsAll.RemoveWatcher(houseStreamingServiceLoginManager);

                houseStreamingServiceLoginManager.Dispose();
                streamingServiceWatcher.Dispose();
                cloudPlaylistsWatcher.Dispose();
                tokenRegistry.Dispose();
            }
        }
    }
}
