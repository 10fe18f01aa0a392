/*
 * Builds and owns the pieces behind the endpoint: a datum factory, a favourites manager and a
 * playlist manager, all on the one TidalClient. The factory's browse-tree support is handed to the
 * favourites manager, so both recognise the same data. Sessions are created on the watchable
 * thread, each given the shared client, factory and managers plus a token from
 * iCancellationTokenSource. Dispose therefore cancels every session's loads before it disposes the
 * managers and the client. Sections are rebuilt on each call from the localisation the app returns
 * for a locale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using CyreTro.Os.App.Support.Extensions;

namespace CyreTro.Tidal.MediaEndpoint
{
    /// <summary>
    /// The streaming service as a media endpoint: its sessions browse the service's roots, the user's favourites, playlists
    /// and mixes and search the catalogue; albums, artists, playlists and tracks are favourited, and the user's playlists
    /// edited through PlaylistManager.
    /// </summary>
    public class TidalMediaEndpoint : IStreamingServiceMediaEndpoint, ISectionSupportingProxyMediaEndpoint, IMediaEndpointFavourites
    {
        /// <summary>
        /// The id is the client's codec constant. It also serves as Udn and as the id given to the
        /// browse-tree support and the playlist manager, so their data carry it.
        /// </summary>
        public const string kId = TidalClient.kTidalCodec;
        private const string kName = "TIDAL";

        private readonly ITagManager iTagManager;
        private readonly IWatchableThread iWatchableThread;
        private readonly TidalSessionOptions iOptions;
        private readonly TidalClient iClient;
        /// <summary>
        /// Called with the caller's locale on each session, tab or section request to get that
        /// locale's strings.
        /// </summary>
        private readonly Func<string[], ILocalisation> iLocalisation;
        private readonly meldaTo.ILog iLog;
        private readonly TidalMediaDatumFactory iDatumFactory;
        private readonly TidalFavouritesManager iFavourites;
        private readonly TidalPlaylistManager iPlaylistManager;
        private readonly IDisposable iFavouritesSubscription;
        private readonly CancellationTokenSource iCancellationTokenSource = new CancellationTokenSource();

        public TidalMediaEndpoint(ITagManager aTagManager, IWatchableThread aWatchableThread, TidalSessionOptions aOptions, TidalClient aClient, Func<string[], ILocalisation> aLocalisation, meldaTo.ILog aLog)
        {
            iTagManager = aTagManager;
            iWatchableThread = aWatchableThread;
            iOptions = aOptions;
            iClient = aClient;
            iLocalisation = aLocalisation;
            iLog = aLog;
            // The lambda reads the client's current user id on each call rather than fixing it at
            // construction.
            iDatumFactory = new TidalMediaDatumFactory(aLog, aTagManager, new BrowseTreeSupport(kId, aTagManager), aOptions, () => aClient.UserId);
            iFavourites = new TidalFavouritesManager(aLog, aClient, iDatumFactory.Support);
            iPlaylistManager = new TidalPlaylistManager(kId, aClient, aTagManager);
            // The subscription is kept so Dispose can end it. The event carries only that
            // something changed, not which kinds.
            iFavouritesSubscription = iFavourites.WhenFavouritesChange.Subscribe(_ => EventFavouritesChanged?.Invoke(this, EventArgs.Empty));
        }

        public IDevice Device => null;
        public string Id => kId;
        public string Name => kName;
        public string Udn => kId;
        public string Artwork => string.Empty;
        public string ModelName => kName;
        public string ModelInfo => string.Empty;
        /// <summary>
        /// The attributes advertised to the app; searching goes through sessions' Match and further
        /// info through GetFurtherInfo below.
        /// </summary>
        public IEnumerable<string> Attributes => new[] { "Search", "GetFurtherInfo" };

        public IMediaEndpointPlaylists PlaylistManager => iPlaylistManager;

        public void CreateSession(string aId, Action<IMediaEndpointSession> aCallback, string[] aLocale)
        {
            // The session is built and handed to aCallback on the watchable thread, where the
            // session's methods assert they run. Every session receives the endpoint's token, so
            // cancelling iCancellationTokenSource reaches all of them.
            iWatchableThread.Schedule(() => aCallback(new TidalMediaEndpointSession(iTagManager, iWatchableThread, iClient, iLocalisation(aLocale), iCancellationTokenSource.Token, iFavourites, iDatumFactory, iPlaylistManager)));
        }

        /// <summary>
        /// Each root the endpoint offers, as "title,tag id".
        /// </summary>
        public void FetchTabs(Action<IEnumerable<string>> aCallback, params string[] aLocale)
        {
            // For example, a section titled "Genres" whose tag id is "g" gives "Genres,g".
            aCallback(Sections(iLocalisation(aLocale)).Select(s => $"{s.Title},{s.Tag.Id}").ToList());
        }

        public void FetchSections(Action<IEnumerable<ContentCollectionInfo>> aCallback, params string[] aLocale)
        {
            aCallback(Sections(iLocalisation(aLocale)));
        }

        /// <summary>
        /// The tab-based structure shows the service's own root tabs; otherwise the flattened sections of those roots.
        /// </summary>
        private IReadOnlyList<ContentCollectionInfo> Sections(ILocalisation aLocalisation)
        {
            var browse = iTagManager.Browse;
            // The option is fixed when the options are built, so one endpoint always returns the
            // same shape.
            if (iOptions.TabBasedNavigationStructure)
            {
                // Five tabs. Genres and Moods appear in both structures under the same tags.
                return new[]
                {
                    new ContentCollectionInfo(aLocalisation.WhatsNewTab, EEndpointSectionContentType.Album, browse.Featured),
                    new ContentCollectionInfo(aLocalisation.TidalRisingTab, EEndpointSectionContentType.Album, browse.Rising),
                    new ContentCollectionInfo(aLocalisation.GenreTab, EEndpointSectionContentType.Genre, browse.Genres),
                    new ContentCollectionInfo(aLocalisation.MoodsTab, EEndpointSectionContentType.Mood, iTagManager.Playlist.PlaylistCategory),
                    new ContentCollectionInfo(aLocalisation.MyTidalTab, EEndpointSectionContentType.Playlist, browse.UserContent),
                };
            }
            // Nineteen sections. The session's List handles UserContent itself and finds each
            // other tag in its root map, so a tag added here must be added there too.
            return new[]
            {
                new ContentCollectionInfo(aLocalisation.NewAlbums, EEndpointSectionContentType.Album, browse.NewAlbums),
                new ContentCollectionInfo(aLocalisation.NewPlaylists, EEndpointSectionContentType.Playlist, browse.NewPlaylists),
                new ContentCollectionInfo(aLocalisation.NewTracks, EEndpointSectionContentType.TrackSlim, browse.NewTracks),
                new ContentCollectionInfo(aLocalisation.RecommendedAlbums, EEndpointSectionContentType.Album, browse.RecommendedAlbums),
                new ContentCollectionInfo(aLocalisation.RecommendedPlaylists, EEndpointSectionContentType.Playlist, browse.RecommendedPlaylists),
                new ContentCollectionInfo(aLocalisation.RecommendedTracks, EEndpointSectionContentType.TrackSlim, browse.RecommendedTracks),
                new ContentCollectionInfo(aLocalisation.TopAlbums, EEndpointSectionContentType.Album, browse.TopAlbums),
                new ContentCollectionInfo(aLocalisation.TopTracks, EEndpointSectionContentType.TrackSlim, browse.TopTracks),
                new ContentCollectionInfo(aLocalisation.LocalAlbums, EEndpointSectionContentType.Album, browse.LocalAlbums),
                new ContentCollectionInfo(aLocalisation.LocalPlaylists, EEndpointSectionContentType.Playlist, browse.LocalPlaylists),
                new ContentCollectionInfo(aLocalisation.LocalTracks, EEndpointSectionContentType.TrackSlim, browse.LocalTracks),
                new ContentCollectionInfo(aLocalisation.ExclusivePlaylists, EEndpointSectionContentType.Playlist, browse.ExclusivePlaylists),
                new ContentCollectionInfo(aLocalisation.TidalRisingAlbums, EEndpointSectionContentType.Album, browse.RisingAlbums),
                new ContentCollectionInfo(aLocalisation.TidalRisingPlaylists, EEndpointSectionContentType.Playlist, browse.RisingPlaylists),
                new ContentCollectionInfo(aLocalisation.TidalRisingTracks, EEndpointSectionContentType.TrackSlim, browse.RisingTracks),
                new ContentCollectionInfo(aLocalisation.GenreTab, EEndpointSectionContentType.Genre, browse.Genres),
                new ContentCollectionInfo(aLocalisation.MoodsTab, EEndpointSectionContentType.Mood, iTagManager.Playlist.PlaylistCategory),
                new ContentCollectionInfo(aLocalisation.MyMixes, EEndpointSectionContentType.Playlist, browse.Mixes),
                new ContentCollectionInfo(aLocalisation.MyTidalTab, EEndpointSectionContentType.Playlist, browse.UserContent),
            };
        }

        /// <summary>
        /// Adds an artist's biography to a copy of the metadata; other items come back as they are.
        /// </summary>
        public async Task<IMediaMetadata> GetFurtherInfo(IMediaMetadata aMetadata, CancellationToken aCancellationToken)
        {
            // Only artist data from this endpoint's own browse tree get a biography. Any other
            // metadata, including metadata that is not a datum, is returned unchanged.
            var datum = aMetadata as IMediaDatum;
            if (datum == null || !iDatumFactory.Support.Supports(datum) || iDatumFactory.Support.GetDatumType(datum) != EDatumType.Artist)
            {
                return aMetadata;
            }
            // The artist's key id must parse as a uint. A failed bio request faults the task this
            // method returns.
            var bio = await iClient.GetArtistBio(uint.Parse(iDatumFactory.Support.GetKeyId(datum)), false, aCancellationToken);
            // The biography tags are added to a new MediaDatum built from aMetadata with the same
            // id and types, not to aMetadata itself.
            var result = new MediaDatum(aMetadata, datum.Id, datum.Type.ToArray());
            result.AddArtistBiographySummaryTag(bio.Summary);
            result.AddArtistBiographyContentTag(bio.Text);
            return result;
        }

        public event EventHandler EventFavouritesChanged;

        public IObservable<IEnumerable<ITag>> WhenFavouritesChange => iFavourites.WhenFavouritesChange;

        public void ToggleFavourited(IMediaDatum aMediaDatum, bool aState, Action aCallback)
        {
            // A failure is only logged. aCallback runs after success, failure and cancellation
            // alike.
            iFavourites.SetFavourited(aMediaDatum, aState).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    iLog.Write($"Tidal: failed to set favourite {t.Exception.GetBaseException()}\n");
                }
                aCallback?.Invoke();
            });
        }

        public bool IsFavourited(IMediaDatum aMediaDatum) => iFavourites.IsFavourited(aMediaDatum);

        public bool CanFavourite(IMediaDatum aMediaDatum) => iFavourites.CanFavourite(aMediaDatum);

        public void Dispose()
        {
            // Cancels the sessions' token first so their pending loads stop, then ends the
            // subscription before disposing the favourites manager. The client is disposed last
            // because both managers use it.
            iCancellationTokenSource.Cancel();
            iFavouritesSubscription.Dispose();
            iFavourites.Dispose();
            iPlaylistManager.Dispose();
            iClient.Dispose();
        }
    }
}
