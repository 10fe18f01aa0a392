// A catalogue service reached through an Airable client, as a media endpoint: browse and search sessions,
// favourites through the items' favourite actions, and the service's playlists.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using meldaTo;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace Airable.MediaEndpoint
{
    public class AirableMediaEndpoint : IStreamingServiceMediaEndpoint, IMediaEndpointFavourites
    {
        private readonly ILog log;
        private readonly IAirableClient client;
        private readonly IWatchableThread thread;
        private readonly ITagManager tagManager;
        private readonly IAirableMediaDatumFactory datumFactory;
        private readonly IAirablePlaylistManager playlistManager;
        private readonly AirableFavouritesManager favouritesManager;
        private readonly IDisposable favouritesSubscription;

        /// <summary>
        /// One TagManager is made here and shared by the datum factory, the playlist manager, the
        /// favourites manager and every session. Two separate BrowseTreeSupport instances are built
        /// for the same serviceId.
        /// </summary>
        public AirableMediaEndpoint(ILog log, string serviceId, string serviceName, IAirableClient airableClient, IWatchableThread thread,
            DatumFactoryFactory datumFactoryFactory, PlaylistManagerFactory playlistManagerFactory, EAirableEndpointOptions options)
        {
            this.log = log;
            this.client = airableClient;
            this.thread = thread;
            this.Id = serviceId;
            this.Name = serviceName;
            this.tagManager = new TagManager();
            // The DisableContainerPins flag of the options is handed to the factory as a bool.
            this.datumFactory = datumFactoryFactory(tagManager, airableClient.DeviceId, new BrowseTreeSupport(serviceId, tagManager), options.HasFlag(EAirableEndpointOptions.DisableContainerPins));
            this.playlistManager = playlistManagerFactory(airableClient, tagManager);
            this.favouritesManager = new AirableFavouritesManager(airableClient, tagManager, new BrowseTreeSupport(serviceId, tagManager));
            // Each batch of changed tags from the favourites manager is also raised as
            // EventFavouritesChanged, so listeners on either the observable or the event are told.
            this.favouritesSubscription = favouritesManager.WhenFavouritesChange.Subscribe(_ => EventFavouritesChanged?.Invoke(this, EventArgs.Empty));
        }

        public IDevice Device => null;
        public string Id { get; }
        public string Name { get; }
        public string Udn => Id;
        public string Artwork => SpecialUri.MakeSpecialUri(Id);
        public string ModelName => Name;
        public string ModelInfo => string.Empty;
        /// <summary>
        /// The one attribute this endpoint reports is "Search".
        /// </summary>
        public IEnumerable<string> Attributes => new[] { "Search" };

        /// <summary>
        /// The service's playlists; null for a service without them.
        /// </summary>
        public IMediaEndpointPlaylists PlaylistManager => playlistManager;

        public void CreateSession(string aId, Action<IMediaEndpointSession> aCallback, string[] aLocale)
        {
            // The session is built on the watchable thread, and the callback is invoked there.
            // Every session gets the same client, factory and favourites manager, so a toggle made
            // in one session is seen by IsFavourited in the others.
            thread.Schedule(() => aCallback(new AirableMediaEndpointSession(log, client, tagManager, thread, datumFactory, favouritesManager, playlistManager)));
        }

        /// <summary>
        /// The service's root menu is browsed instead of tabs.
        /// </summary>
        public void FetchTabs(Action<IEnumerable<string>> aCallback, params string[] aLocale)
        {
            // An empty tab list, so browsing starts from the service's root menu.
            aCallback(new string[0]);
        }

        public Task<IMediaMetadata> GetFurtherInfo(IMediaMetadata aMetadata, CancellationToken aCancellationToken)
        {
            return Task.FromResult(aMetadata);
        }

        public event EventHandler EventFavouritesChanged;

        public IObservable<IEnumerable<ITag>> WhenFavouritesChange => favouritesManager.WhenFavouritesChange;

        public void ToggleFavourited(IMediaDatum aMediaDatum, bool aState, Action aCallback)
        {
            // The manager returns without a request when the item cannot be favourited or is
            // already in the state asked for. The callback still runs in that case, and also after
            // a fault, once the fault has been logged.
            favouritesManager.ToggleFavourited(aMediaDatum, aState).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    log.Write("Airable: failed to set favourite {0}\n", t.Exception.GetBaseException());
                }
                aCallback?.Invoke();
            });
        }

        public bool IsFavourited(IMediaDatum aMediaDatum) => favouritesManager.IsFavourited(aMediaDatum);

        public bool CanFavourite(IMediaDatum aMediaDatum) => favouritesManager.CanFavourite(aMediaDatum);

        public void Dispose()
        {
            // The subscription is ended before the manager, which owns the subject, is disposed.
            // The playlist manager is disposed only if it implements IDisposable, and the
            // null-conditional call also covers a service without playlists.
            favouritesSubscription.Dispose();
            favouritesManager.Dispose();
            (playlistManager as IDisposable)?.Dispose();
        }
    }
}
