/*
 * Keeps six streaming services tied to the app's current room and passes their media endpoints on
 * to the caller. Two sources feed OnRoomsChanged: the Redux store's CurrentRoom and RoomsAvailable
 * values, and the ordered room callbacks that fill a room cache. OnRoomsChanged turns them into
 * one room, or null, and pushes it into a BehaviorSubject that every service observes. Each
 * service's endpoint stream goes through OnEndpointChangedFor, which swaps the tracked endpoint
 * for that service and notifies the favourites manager and the caller. Dispose sets a flag that
 * stops further room updates, then releases subscriptions and services through the watched thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Airable;
using bravarex.Core.Browse.Watchers;
using bravarex.Core.SelectedRoom.Store;
using CyreTro.Os.App;
using CyreTro.Os.App.HttpClients;
using meldaTo;
using Redux;
using StreamingService;
using StreamingService.OAuth;

namespace bravarex.Core.Browse.Store.Watchers
{
    /// <summary>
    /// Of the ordered-room callbacks, only add and remove do work; open, initialised, close and
    /// move are left empty.
    /// </summary>
    internal class StreamingServiceWatcher : IOrderedWatcher<IStandardRoom>, IDisposable
    {
        private readonly ILog log;
        private readonly IStore<AppState> store;

        private readonly ITagManager tagManager;
        private readonly IWatchableThread thread;
        private readonly IOAuthFactory oAuthFactory;
        private readonly AirableHttpClient airableApiV2;
        private readonly ILocalisedTextProvider textProvider;
        private readonly IDisposable currentRoomSubscription;
        private readonly Action<IProxyMediaEndpoint> onAdded;
        private readonly Action<IProxyMediaEndpoint> onRemoved;
        private readonly IHttpClientFactory httpClientFactory;
        private readonly AirableApiFactory airableRadioApiFactory;

        /// <summary>
        /// Room id to room, filled only by OrderedAdd and OrderedRemove; a current room id that is
        /// not in here is treated as unavailable.
        /// </summary>
        private readonly Dictionary<string, IStandardRoom> roomCache;

        /// <summary>
        /// Holds the per-service state watchers and endpoint subscriptions, so one Dispose call
        /// releases them all.
        /// </summary>
        private readonly CompositeDisposable streamingServiceWatchers;

        /// <summary>
        /// Starts as null and is shared by every service; SetRadioPresetName and
        /// StopIfPlayingFromDeezer also read its Value directly.
        /// </summary>
        private readonly BehaviorSubject<IStandardRoom> observableCurrentRoom;
        private readonly Dictionary<string, IStreamingService> streamingServices;
        /// <summary>
        /// Last non-null endpoint per hard-coded service key; the dictionary is also the lock
        /// object for OnEndpointChangedFor.
        /// </summary>
        private readonly Dictionary<string, IProxyMediaEndpoint> currentEndpoints;
        private readonly IStreamingServiceCredentials streamingServiceCredentials;

        private readonly IMediaEndpointPlaylistManager mediaEndpointPlaylistManager;
        private readonly IMediaEndpointFavouritesManager mediaEndpointFavouriteManager;

        private readonly IOwnedStreamingService tidal;
        private readonly IOwnedStreamingService qobuz;
        private readonly IOwnedStreamingService tuneIn;
        private readonly IOwnedStreamingService deezer;
        private readonly IOwnedStreamingService calmRadio;
        private readonly IOwnedStreamingService airableRadio;

        private bool disposed;
        /// <summary>
        /// Last room id and availability seen by OnRoomsChanged, kept so that repeated identical
        /// states do not re-emit the room.
        /// </summary>
        private string currentRoomId;
        private bool isCurrentRoomAvailable;

        public StreamingServiceWatcher
        (
            IWatchableThread thread,
            IStore<AppState> store,
            IHttpClientFactory httpClientFactory,
            ILog log,
            ILocalisedTextProvider textProvider,
            IMediaEndpointPlaylistManager playlistManager,
            IMediaEndpointFavouritesManager favouritesManager,
            IOAuthFactory oAuthFactory,
            AirableHttpClient airableApiV2,
            AirableApiFactory airableRadioApiFactory,
            Action<IProxyMediaEndpoint> onEndpointAdded,
            Action<IProxyMediaEndpoint> onEndpointRemoved
        )
        {
            this.log = log;
            this.airableApiV2 = airableApiV2;
            this.airableRadioApiFactory = airableRadioApiFactory;
            this.store = store;
            this.thread = thread;
            this.textProvider = textProvider;
            this.oAuthFactory = oAuthFactory;
            this.httpClientFactory = httpClientFactory;

            this.mediaEndpointPlaylistManager = playlistManager;
            mediaEndpointFavouriteManager = favouritesManager;

            // The favourites manager registers an endpoint before the caller hears of it, and
            // unregisters it before the caller is told it was removed.
            onAdded = endpoint =>
            {
                mediaEndpointFavouriteManager.Register(endpoint);
                onEndpointAdded(endpoint);
            };

            onRemoved = endpoint =>
            {
                mediaEndpointFavouriteManager.UnRegister(endpoint);
                onEndpointRemoved(endpoint);
            };

            tagManager = new TagManager();

            roomCache = new Dictionary<string, IStandardRoom>();
            streamingServices = new Dictionary<string, IStreamingService>();
            currentEndpoints = new Dictionary<string, IProxyMediaEndpoint>();

            observableCurrentRoom = new BehaviorSubject<IStandardRoom>(null);

            streamingServiceWatchers = new CompositeDisposable();

            // The settings come from the MvvmCross IoC container rather than the constructor; the
            // credentials built from them supply the default usernames in GetDefaultUsername.
            var oAuthSettings = new evtaFen.PeldevioToLorbeTorSettingsAdapter(MvvmCross.Mvx.IoCProvider.Resolve<evtaFen.ISettings>());
            streamingServiceCredentials = new StreamingServiceCredentials(thread, oAuthSettings);

            // Anonymous types compare by member values, so only a change to CurrentRoom or
            // RoomsAvailable passes. The handler is scheduled onto the watched thread because
            // OnRoomsChanged asserts that thread.
            currentRoomSubscription = store
                .DistinctUntilChanged(
                    state => new
                    {
                        state.House.CurrentRoom,
                        state.House.RoomsAvailable
                    })
                .Subscribe(state =>
                {
                    thread.Schedule(() =>
                    {
                        OnRoomsChanged(state);
                    });
                });

            // All services get verbose HTTP logging off and the shared room subject, which must
            // already exist at this point.
            tidal = CreateTidal(false, observableCurrentRoom);
            qobuz = CreateQobuz(false, observableCurrentRoom);
            deezer = CreateDeezer(false, observableCurrentRoom);
            tuneIn = CreateTuneIn(false, observableCurrentRoom);
            calmRadio = CreateCalmRadio(false, observableCurrentRoom);
            airableRadio = CreateAirableRadio(false, observableCurrentRoom);

            streamingServiceWatchers.Add(CreateStateWatcher(tidal));
            streamingServiceWatchers.Add(CreateStateWatcher(qobuz));
            streamingServiceWatchers.Add(CreateStateWatcher(deezer));
            streamingServiceWatchers.Add(CreateStateWatcher(tuneIn));
            streamingServiceWatchers.Add(CreateStateWatcher(calmRadio));
            streamingServiceWatchers.Add(CreateStateWatcher(airableRadio));

            // These literal keys name entries in currentEndpoints; the same strings are the cases
            // in GetDefaultUsername.
            streamingServiceWatchers.Add(tidal.Endpoint.Subscribe(ep => OnEndpointChangedFor("tidalhifi.com", ep)));
            streamingServiceWatchers.Add(qobuz.Endpoint.Subscribe(ep => OnEndpointChangedFor("qobuz.com", ep)));
            streamingServiceWatchers.Add(deezer.Endpoint.Subscribe(ep => OnEndpointChangedFor("deezer.com", ep)));
            streamingServiceWatchers.Add(tuneIn.Endpoint.Subscribe(ep => OnEndpointChangedFor("tunein.com", ep)));
            streamingServiceWatchers.Add(calmRadio.Endpoint.Subscribe(ep => OnEndpointChangedFor("calmradio.com", ep)));
            streamingServiceWatchers.Add(airableRadio.Endpoint.Subscribe(ep => OnEndpointChangedFor("airable.radio", ep)));

            // Dictionary.Add throws ArgumentException if two services report the same ServiceId.
            streamingServices.Add(tidal.ServiceId, tidal);
            streamingServices.Add(qobuz.ServiceId, qobuz);
            streamingServices.Add(deezer.ServiceId, deezer);
            streamingServices.Add(tuneIn.ServiceId, tuneIn);
            streamingServices.Add(calmRadio.ServiceId, calmRadio);
            streamingServices.Add(airableRadio.ServiceId, airableRadio);
        }

        /// <summary>
        /// Throws KeyNotFoundException for an id not registered in the constructor.
        /// </summary>
        public IStreamingService GetServiceById(string serviceId) => streamingServices[serviceId];

        public void OrderedOpen()
        {
        }
        public void OrderedInitialised()
        {
        }
        public void OrderedClose()
        {
        }

        /// <summary>
        /// Dictionary.Add throws if the room id is already cached. Re-evaluating with the current
        /// store state lets a room that arrives after the store selected it become available.
        /// </summary>
        public void OrderedAdd(IStandardRoom room, uint index)
        {
            roomCache.Add(room.Id, room);
            OnRoomsChanged(store.GetState());
        }

        public void OrderedMove(IStandardRoom item, uint from, uint to)
        {
        }

        /// <summary>
        /// Removing an id that is not cached does nothing; re-evaluation then emits null if the
        /// removed room was current.
        /// </summary>
        public void OrderedRemove(IStandardRoom room, uint index)
        {
            roomCache.Remove(room.Id);
            OnRoomsChanged(store.GetState());
        }

        /// <summary>
        /// Emits when the id changes or availability flips. For example, with current room "A" not
        /// cached, it emits null. OrderedAdd of A then flips availability from false to true and
        /// emits A. A change to uncached "B" emits null again, because the id changed. Availability
        /// comes from the cache, not from state.House.RoomsAvailable.
        /// </summary>
        private void OnRoomsChanged(AppState state)
        {
            try
            {
                thread.Assert();

                // Scheduled callbacks that run after Dispose return here without touching the
                // subject.
                if (disposed)
                    return;

                var roomIdChangeDetected = currentRoomId != state.House.CurrentRoom;

                currentRoomId = state.House.CurrentRoom;

                var room = currentRoomId != null && roomCache.ContainsKey(currentRoomId) ? roomCache[currentRoomId] : null;

                var roomAvailable = room != null;

                if (isCurrentRoomAvailable != roomAvailable || roomIdChangeDetected)
                {
                    isCurrentRoomAvailable = roomAvailable;
                    observableCurrentRoom.OnNext(room);
                }
            }
            catch (Exception e)
            {
                // Any exception is logged and not rethrown.
                this.log.With("StreamingServiceWatcher", "OnRoomsChanged").Write("Store subscription failed.", e);
            }
        }

        /// <summary>
        /// Binds the service's combined state, preferred login method, default username and current
        /// username to the store through a StreamingServiceStateWatcher.
        /// </summary>
        private IDisposable CreateStateWatcher(IStreamingService service)
        {
            return new StreamingServiceStateWatcher(
                service.ServiceId,
                store,
                service.CombinedState,
                service.PreferredLoginMethod,
                GetDefaultUsername(service.ServiceId),
                service.CurrentUsername);
        }

        /// <summary>
        /// Four services take their username from the saved credentials. Deezer and Airable radio
        /// get fixed values. Any other id throws, so a new service needs a case here before
        /// CreateStateWatcher is called for it.
        /// </summary>
        private IObservable<string> GetDefaultUsername(string serviceId)
        {
            switch (serviceId)
            {
                case "tidalhifi.com": return streamingServiceCredentials.TidalUsername.ToObservable(nameof(GetDefaultUsername));
                case "qobuz.com": return streamingServiceCredentials.QobuzUsername.ToObservable(nameof(GetDefaultUsername));
                case "tunein.com": return streamingServiceCredentials.TuneInUsername.ToObservable(nameof(GetDefaultUsername));
                case "calmradio.com": return streamingServiceCredentials.CalmRadioUsername.ToObservable(nameof(GetDefaultUsername));

                case "deezer.com": return Observable.Return(String.Empty);
                case "airable.radio": return Observable.Return("Unknown");
                default: throw new ArgumentException("Unknown service.", nameof(serviceId));
            }
        }

        /// <summary>
        /// The previous endpoint is always removed before the new one is added, even when the same
        /// instance arrives again. A null endpoint only clears the entry. For example, tidal
        /// emitting E1 then null gives: add E1, then remove E1.
        /// </summary>
        private void OnEndpointChangedFor(string serviceId, IProxyMediaEndpoint incomingEndpoint)
        {
            lock (currentEndpoints)
            {
                IProxyMediaEndpoint previousEndpoint = null;

                if (currentEndpoints.TryGetValue(serviceId, out previousEndpoint))
                {
                    onRemoved(previousEndpoint);
                }

                if (incomingEndpoint != null)
                {
                    currentEndpoints[serviceId] = incomingEndpoint;
                    onAdded(incomingEndpoint);
                }
                else
                {
                    currentEndpoints.Remove(serviceId);
                }
            }
        }

        private IOwnedStreamingService CreateTidal(bool verboseHttpLogging,
            IObservable<IStandardRoom> observableCurrentRoom)
        {
            // Localisation for Tidal is built per requested locale array from the shared text
            // provider.
            Func<string[], CyreTro.Tidal.MediaEndpoint.ILocalisation> createLocalised = locale => Browse.Tidal.TidalLocalisationFactory.Create(locale, textProvider);

            return StreamingServiceTidal.Create
            (
                log,
                thread,
                mediaEndpointPlaylistManager,
                oAuthFactory,
                httpClientFactory,
                verboseHttpLogging,
                createLocalised,
                observableCurrentRoom,
                textProvider,
                false
            );
        }

        private IOwnedStreamingService CreateQobuz(bool verboseHttpLogging, IObservable<IStandardRoom> observableCurrentRoom)
        {
            return StreamingServiceQobuz.Create
            (
                log,
                thread,
                mediaEndpointPlaylistManager,
                oAuthFactory,
                httpClientFactory,
                verboseHttpLogging,
                locale => Browse.Qobuz.QobuzLocalisationFactory.Create(locale, textProvider),
                observableCurrentRoom,
                textProvider
            );
        }

        private IOwnedStreamingService CreateTuneIn(bool verboseHttpLogging,
            IObservable<IStandardRoom> observableCurrentRoom)
        {
            // TuneIn login and logout both rewrite the radio preset name on whichever room is
            // current at that moment.
            Func<string, Task> loginSetterFunc = xname => SetRadioPresetName(true, xname);
            Func<string, Task> logoutSetterFunc = xname => SetRadioPresetName(false, xname);

            return StreamingServiceTuneIn.Create
            (
                log,
                thread,
                oAuthFactory,
                httpClientFactory,
                verboseHttpLogging,
                loginSetterFunc,
                logoutSetterFunc,
                observableCurrentRoom,
                textProvider
            );
        }

        private IOwnedStreamingService CreateCalmRadio(bool verboseHttpLogging, 
            IObservable<IStandardRoom> observableCurrentRoom)
        {
            // Localisation for Calm Radio is built per requested locale array from the shared text
            // provider.
            Func<string[], CyreTro.CalmRadio.MediaEndpoint.ILocalisation> createLocalised = locale => Browse.CalmRadio.CalmRadioLocalisationFactory.Create(locale, textProvider);

            return StreamingServiceCalmRadio.Create
            (
                log,
                thread,
                oAuthFactory,
                httpClientFactory,
                verboseHttpLogging,
                createLocalised,
                observableCurrentRoom,
                textProvider
            );
        }

        private IOwnedStreamingService CreateDeezer(bool verboseHttpLogging, 
            IObservable<IStandardRoom> observableCurrentRoom)
        {
            return StreamingServiceDeezer.Create
            (
                log,
                thread,
                airableApiV2,
                mediaEndpointPlaylistManager,
                verboseHttpLogging,
                _ => StopIfPlayingFromDeezer(),
                observableCurrentRoom,
                textProvider
            );
        }

        private IOwnedStreamingService CreateAirableRadio(bool verboseHttpLogging,
            IObservable<IStandardRoom> observableCurrentRoom)
        {
            return StreamingServiceAirableRadio.Create(
                log,
                thread,
                airableRadioApiFactory,
                mediaEndpointPlaylistManager,
                verboseHttpLogging,
                observableCurrentRoom,
                textProvider);
        }

        /// <summary>
        /// With no current room there is nothing to update, so a completed task is returned.
        /// </summary>
        private Task SetRadioPresetName(bool login, string username)
        {
            if (observableCurrentRoom.Value != null)
            {
                return StreamingServiceTuneIn.SetRadioPresetNameOn(observableCurrentRoom.Value, login, username);
            }

            return Task.CompletedTask;
        }

        private void StopIfPlayingFromDeezer()
        {
            // roomId is null when no room is current; the action is dispatched either way.
            var roomId = observableCurrentRoom.Value?.Id;
            store.Dispatch(new StopPlaybackIfFromDeezerWhenLoggedOut(roomId));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing false nothing is released. The flag is set first so that any
        /// OnRoomsChanged already scheduled returns early. Subscriptions go before services, so no
        /// endpoint or state callback reaches a disposed service. The subject is disposed last,
        /// after the thread.Execute call.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            disposed = true;

            thread.Execute(() =>
            {
                currentRoomSubscription.Dispose();
                streamingServiceWatchers.Dispose();

                tidal.Dispose();
                qobuz.Dispose();
                deezer.Dispose();
                tuneIn.Dispose();
                calmRadio.Dispose();
                airableRadio.Dispose();
            });

            observableCurrentRoom.Dispose();
        }
    }
}
