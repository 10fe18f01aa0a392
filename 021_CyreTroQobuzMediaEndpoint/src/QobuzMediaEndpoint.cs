/*
 * Presents the service as a media endpoint. It builds sessions that browse and search, lists the
 * top-level tabs, adds artist biographies and forwards favourite and playlist operations. One
 * datum factory, one favourites manager and one playlist manager are created at construction.
 * These are shared by every session, along with a cancellation token that Dispose cancels.
 * Favourite changes reach callers both as an observable and, through a subscription, as
 * EventFavouritesChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using CyreTro.Os.App.Support.Extensions;
using CyreTro.Qobuz.Client;

namespace CyreTro.Qobuz.MediaEndpoint
{
    /// <summary>
    /// The streaming service as a media endpoint: its sessions browse the featured lists, the genres and the user's
    /// favourites, playlists and purchases and search the catalogue; albums, artists, playlists and tracks are
    /// favourited, and the user's playlists edited through PlaylistManager.
    /// </summary>
    public class QobuzMediaEndpoint : IStreamingServiceMediaEndpoint, IMediaEndpointFavourites
    {
        /// <summary>
        /// The client's codec constant serves as Id and Udn, and as the id given to the browse tree
        /// and the playlist manager.
        /// </summary>
        public const string kId = QobuzClient.kQobuzCodec;
        private const string kName = "Qobuz";

        private readonly ITagManager iTagManager;
        private readonly IWatchableThread iWatchableThread;
        private readonly IQobuzClientFactory iClientFactory;
        private readonly Func<string[], ILocalisation> iLocalisation;
        private readonly meldaTo.ILog iLog;
        private readonly QobuzMediaDatumFactory iDatumFactory;
        private readonly QobuzFavouritesManager iFavourites;
        private readonly QobuzPlaylistManager iPlaylistManager;
        private readonly IDisposable iFavouritesSubscription;
        private readonly CancellationTokenSource iCancellationTokenSource = new CancellationTokenSource();

        public QobuzMediaEndpoint(ITagManager aTagManager, IWatchableThread aWatchableThread, IQobuzClientFactory aClientFactory, Func<string[], ILocalisation> aLocalisation, meldaTo.ILog aLog)
        {
            iTagManager = aTagManager;
            iWatchableThread = aWatchableThread;
            iClientFactory = aClientFactory;
            iLocalisation = aLocalisation;
            iLog = aLog;
            // Its Support is handed to the favourites manager, so favourites and sessions read
            // datums through the same browse tree.
            iDatumFactory = new QobuzMediaDatumFactory(aTagManager, new BrowseTreeSupport(kId, aTagManager), aLog);
            iFavourites = new QobuzFavouritesManager(aLog, aClientFactory.FavouriteClient, iDatumFactory.Support);
            iPlaylistManager = new QobuzPlaylistManager(kId, aClientFactory.PlaylistClient, aTagManager);
            iFavouritesSubscription = iFavourites.WhenFavouritesChange.Subscribe(_ => EventFavouritesChanged?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// The endpoint is not tied to a device: Device is null, and Artwork and ModelInfo are
        /// empty.
        /// </summary>
        public IDevice Device => null;
        public string Id => kId;
        public string Name => kName;
        public string Udn => kId;
        public string Artwork => string.Empty;
        public string ModelName => kName;
        public string ModelInfo => string.Empty;
        public IEnumerable<string> Attributes => new[] { "Search", "GetFurtherInfo" };

        public IMediaEndpointPlaylists PlaylistManager => iPlaylistManager;

        public void CreateSession(string aId, Action<IMediaEndpointSession> aCallback, string[] aLocale)
        {
            // The session is built on the watchable thread and handed to aCallback there. Each
            // session gets labels for its own locale, plus the endpoint's shared token,
            // favourites, datum factory and playlist manager.
            iWatchableThread.Schedule(() => aCallback(new QobuzMediaEndpointSession(iTagManager, iWatchableThread, iClientFactory, iLocalisation(aLocale),
                iCancellationTokenSource.Token, iFavourites, iDatumFactory, iPlaylistManager)));
        }

        /// <summary>
        /// Each root the sessions list, as "title,tag id".
        /// </summary>
        public void FetchTabs(Action<IEnumerable<string>> aCallback, params string[] aLocale)
        {
            var localisation = iLocalisation(aLocale);
            var browse = iTagManager.Browse;
            var tabs = new[]
            {
                (localisation.NewReleases, browse.New), (localisation.QobuzPlaylists, browse.Playlists), (localisation.MostStreamed, browse.Popular),
                (localisation.BestSellers, browse.BestSellers), (localisation.QobuzPicks, browse.EditorPicks), (localisation.PressAwards, browse.Press),
                (localisation.GenreTab, browse.Genres), (localisation.MyQobuzTab, browse.UserContent),
            };
            // Lists eight tabs in a fixed order. For example, a label "Genres" with a tag whose Id
            // is "genres" becomes "Genres,genres".
            aCallback(tabs.Select(t => $"{t.Item1},{t.Item2.Id}").ToList());
        }

        /// <summary>
        /// Adds an artist's biography to a copy of the metadata; other items come back as they are.
        /// </summary>
        public async Task<IMediaMetadata> GetFurtherInfo(IMediaMetadata aMetadata, CancellationToken aCancellationToken)
        {
            var datum = aMetadata as IMediaDatum;
            // Anything that is not an artist datum of this service is returned as the same
            // instance, with no request.
            if (datum == null || !iDatumFactory.Support.Supports(datum) || iDatumFactory.Support.GetDatumType(datum) != EDatumType.Artist)
            {
                return aMetadata;
            }
            var artist = await iClientFactory.ArtistClient.GetArtist(iDatumFactory.Support.GetKeyId(datum), aCancellationToken);
            // A new MediaDatum with the same id and types leaves the input unchanged; the
            // biography tags are added only to the copy.
            var result = new MediaDatum(aMetadata, datum.Id, datum.Type.ToArray());
            result.AddArtistBiographySummaryTag(artist.Biography?.Summary);
            result.AddArtistBiographyContentTag(artist.Biography?.Content);
            return result;
        }

        public event EventHandler EventFavouritesChanged;

        public IObservable<IEnumerable<ITag>> WhenFavouritesChange => iFavourites.WhenFavouritesChange;

        public void ToggleFavourited(IMediaDatum aMediaDatum, bool aState, Action aCallback)
        {
            // The continuation runs whether or not the change succeeded, so aCallback always
            // fires. A fault is only logged, and a cancelled task also reaches the callback.
            iFavourites.SetFavourited(aMediaDatum, aState).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    iLog.Write($"Qobuz: failed to set favourite {t.Exception.GetBaseException()}\n");
                }
                aCallback?.Invoke();
            });
        }

        public bool IsFavourited(IMediaDatum aMediaDatum) => iFavourites.IsFavourited(aMediaDatum);

        public bool CanFavourite(IMediaDatum aMediaDatum) => iFavourites.CanFavourite(aMediaDatum);

        public void Dispose()
        {
            // Cancelling first stops session work and pending requests. The subscription is
            // removed before the favourites manager is disposed, so nothing it reports during
            // teardown reaches EventFavouritesChanged. The client factory goes last because it
            // disposes the session that every client, manager and session uses.
            iCancellationTokenSource.Cancel();
            iFavouritesSubscription.Dispose();
            iFavourites.Dispose();
            iPlaylistManager.Dispose();
            iClientFactory.Dispose();
        }
    }
}
