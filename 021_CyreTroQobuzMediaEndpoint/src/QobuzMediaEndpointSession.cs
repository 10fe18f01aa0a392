/*
 * Presents the Qobuz catalogue and the user's library as a browsable tree of media datums. It
 * turns browse tags, container datums and search tags into client requests and publishes each
 * result as one current snapshot. List, Browse and Match each cancel the previous request through
 * a fresh linked token, then choose a branch from the datum's stored keys or type tags. That
 * branch calls CreateSnapshot with a request function, an item-to-datum factory and a callback.
 * CreateSnapshot works on the watchable thread, rewires the favourites and playlist-change
 * subscriptions, and DoCreateSnapshot hands each finished result to the callback, which replaces
 * snapshotAdapter. Sort, Filter, Capabilities and Snapshot all read that adapter, so they reflect
 * the most recently delivered browse.
 */
using CyreTro.MediaEndpoint.Support;
using CyreTro.Qobuz.Client;
using CyreTro.Os.App;
using CyreTro.Os.App.Support.Extensions;
using CyreTro.Os.App.Support.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using EDatumType = CyreTro.MediaEndpoint.Support.EDatumType;


namespace CyreTro.Qobuz.MediaEndpoint
{
    /// <summary>
    /// One session holds one current result at a time. Every List, Browse or Match call replaces
    /// the request token, the favourites watcher, the playlist reload subscription and, once data
    /// arrives, the snapshot adapter. Calls that touch this state assert or schedule onto
    /// iWatchableThread, so they are expected to run on that thread.
    /// </summary>
    public class QobuzMediaEndpointSession : IFetchByIdSupportingMediaEndpointSession
    {
        /// <summary>
        /// Pause handed to the throttled chunked loading policy built in the constructor, spacing
        /// the requests it issues while loading items for sorting and filtering.
        /// </summary>
        private static readonly TimeSpan kDelayBetwenRequests = TimeSpan.FromMilliseconds(330);
        private const int kMaxParallelRequests = 2;
        private const int kMaxChunkSize = 500;
        /// <summary>
        /// A token created already cancelled. Sort and Filter substitute it when there is no live
        /// request source, so their own IsCancellationRequested check returns false before touching
        /// the adapter.
        /// </summary>
        private static readonly CancellationToken kCancelledToken = new CancellationToken(true);

        private readonly ITagManager iTagManager;
        private readonly IWatchableThread iWatchableThread;
        private readonly IQobuzClientFactory iQobuzClientFactory;
        /// <summary>
        /// Builds every datum this session returns. Through its Support member it also reads stored
        /// keys (root, level1, level2, artist ids) back from datums during Browse.
        /// </summary>
        private readonly QobuzMediaDatumFactory iFactory;
        private readonly DisposeHandler iDisposeHandler;
        private readonly ILocalisation iLocalisation;
        /// <summary>
        /// Session-wide token. Each per-request source is linked to it, so cancelling it cancels
        /// every request. FetchById and FullyPopulateIncompleteArtistDatum use it directly, so a
        /// newer Browse does not cancel those calls.
        /// </summary>
        private readonly CancellationToken iCancellationToken;
        private readonly CyreTro.MediaEndpoint.Support.IFavouritesManager iFavouritesManager;
        /// <summary>
        /// Taken from the playlist manager once. CreateSnapshot subscribes to it on each new browse
        /// so the current listing reloads whenever playlists change.
        /// </summary>
        private readonly IObservable<Object> playlistChangedObservable;
        /// <summary>
        /// One loading policy shared by every ModifiableSnapshotAdapter this session creates,
        /// rather than one per browse.
        /// </summary>
        private readonly ISnapshotContentLoadingPolicy<IMediaDatum> sortingLoadingPolicy;

        /// <summary>
        /// Set only through the write-only Error property. While it is null, OnError drops errors.
        /// </summary>
        private Action<Exception> iErrorAction;
        /// <summary>
        /// Source for the request in flight. RefreshCancellationToken cancels and replaces it on
        /// every List, Browse and Match, and Dispose sets it back to null.
        /// </summary>
        private CancellationTokenSource iCancellationTokenSource;
        /// <summary>
        /// Subscription to favourites changes for the current listing only. CreateSnapshot disposes
        /// the previous one before subscribing again, so at most one is live.
        /// </summary>
        private IDisposable iFavouritesWatcher;

        // snapshot keys
        public const string kRoot = "root";
        public const string kLevel1 = "level1";
        public const string kLevel2 = "level2";
        public const string kNewReleases = "new-releases-full";
        public const string kEditorPicks = "editor-picks";
        public const string kMostStreamed = "most-streamed";
        public const string kBestSellers = "best-sellers";
        public const string kPressAwards = "press-awards";
        public const string kFavourites = "favourites";
        public const string kPurchased = "purchased";
        public const string kPlaylist = "playlist";
        public const string kPlaylists = "playlists";
        public const string kTopAlbums = "top-albums";
        public const string kAlbum = "album";
        public const string kTrack = "track";
        public const string kArtist = "artist";

        public const string kArtistInfo = "artistInfo";
        public const string kTopTracks = "top-tracks";
        public const string kLatestRelease = "latest-release";
        public const string kAlbums = "albums";
        public const string kAppearsOn = "appears-on";
        public const string kArtistSuggestions = "artist-suggestions";

        // To deal with potential performance hazards when trying to sort/filter huge collections, we cap the max number of accepted items for Actions
        // See the MediaEndpoint.Support ModifableSnapshotAdapter.
        // For Qobuz, playlists can presumably hold upwards of 2500 (Elvis' "hit" collection is just shy of 2000 and server times out before finishing
        // the Multiligual sorting)
        private const int kMaxItemCountForSortingAndFiltering = 2500;

        /// <summary>
        /// Only stores dependencies and builds the loading policy. No subscriptions are made here;
        /// CreateSnapshot makes them on the first browse. From playlistManager only the
        /// WhenPlaylistsChanged stream is kept.
        /// </summary>
        public QobuzMediaEndpointSession(ITagManager aTagManager, IWatchableThread aWatchableThread, IQobuzClientFactory aClientFactory, ILocalisation aLocalisation,
            CancellationToken aCancellationToken, CyreTro.MediaEndpoint.Support.IFavouritesManager aFavouritesManager, QobuzMediaDatumFactory aFactory, QobuzPlaylistManager playlistManager)
        {
            iTagManager = aTagManager;
            iFavouritesManager = aFavouritesManager;
            iWatchableThread = aWatchableThread;
            iQobuzClientFactory = aClientFactory;
            iDisposeHandler = new DisposeHandler();
            iLocalisation = aLocalisation;
            iCancellationToken = aCancellationToken;
            iFactory = aFactory;

            playlistChangedObservable = playlistManager.WhenPlaylistsChanged;

            // The cached policy wraps a throttled, chunked one. The chunked policy loads items in
            // chunks of up to 500 with two requests in parallel, spaced by kDelayBetwenRequests.
            sortingLoadingPolicy = new CachedItemLoadingPolicy<IMediaDatum>(
                new ThrottledChunkedLoadingPolicy<IMediaDatum>(
                    thread: aWatchableThread,
                    maxChunkSize: 500,
                    maxParallelRequests: 2, // Qobuz allows a max of 5, parallilizing actually starts to give a decent speedup at 3
                    delayBetweenRequests: kDelayBetwenRequests)
            );

            // The field would start as null anyway. Until the first callback assigns an adapter,
            // SortingOptions is empty, Capabilities is empty and Snapshot returns null.
            snapshotAdapter = null;
        }

        /// <summary>
        /// Computed again on every read, so it follows the current adapter and its item total.
        /// </summary>
        public IReadOnlyList<EMediaEndpointSessionCapabilities> Capabilities => GetCapabilities();

        /// <summary>
        /// Falls back to an empty array when no snapshot has been delivered yet.
        /// </summary>
        public IReadOnlyList<ITag> SortingOptions => snapshotAdapter?.AvailableSortingOptions ?? Array.Empty<ITag>();

        public int MaxItemCountForSortingAndFiltering => kMaxItemCountForSortingAndFiltering;

        /// <summary>
        /// Returns true only when a live request exists, an adapter exists and the adapter reports
        /// that it sorted. A missing adapter gives null, and "is true" turns that into false.
        /// </summary>
        public bool Sort(ITag tag)
        {
            // ?? binds tighter than the conditional, so a null source counts as cancelled. Either
            // a null or a cancelled source selects kCancelledToken and the method returns false.
            // Otherwise the adapter is given the current request's token, so a later browse
            // cancels the sort.
            var ct = iCancellationTokenSource?.IsCancellationRequested ?? true
                ? kCancelledToken
                : iCancellationTokenSource.Token;
            if (ct.IsCancellationRequested) return false;
            return snapshotAdapter?.Sort(tag, ct) is true;
        }

        /// <summary>
        /// Same token gate as Sort. The query is handed to the adapter with the current request's
        /// token, and the result is true only when the adapter reports true.
        /// </summary>
        public bool Filter(string query)
        {
            var ct = iCancellationTokenSource?.IsCancellationRequested ?? true
                ? kCancelledToken
                : iCancellationTokenSource.Token;
            if (ct.IsCancellationRequested) return false;
            return snapshotAdapter?.Filter(query, ct) is true;
        }


        /// <summary>
        /// Filter is offered only when the current listing is no larger than the sorting/filtering
        /// cap, and Sort is added only if the adapter exposes sort options. A total of 1800 gives
        /// Filter, plus Sort when options exist. A total of 3000, or no adapter at all, gives an
        /// empty list.
        /// </summary>
        private IReadOnlyList<EMediaEndpointSessionCapabilities> GetCapabilities()
        {
            List<EMediaEndpointSessionCapabilities> capabilities = null;

            // With no adapter the null-propagated total is a null int?, and the lifted <=
            // comparison with null is false, so no capabilities are added.
            if (snapshotAdapter?.Snapshot.Total <= kMaxItemCountForSortingAndFiltering)
            {
                capabilities = new List<EMediaEndpointSessionCapabilities>(2)
                    { EMediaEndpointSessionCapabilities.Filter };

                // Listings built through CreateSnapshotCallback are given no sort options, so
                // their capabilities stop at Filter.
                if (SortingOptions.Count > 0) capabilities.Add(EMediaEndpointSessionCapabilities.Sort);
            }

            return capabilities
                   ?? new List<EMediaEndpointSessionCapabilities>(0);
        }

        /// <summary>
        /// Entry point for top-level browse tags. It cancels any earlier request, maps the tag to a
        /// root, and builds a synthetic root container that the child datums are parented to. The
        /// callback fires each time the resulting snapshot adapter reports a change.
        /// </summary>
        public void List(ITag aTag, Action aCallback)
        {
            iWatchableThread.Assert();
            // Cancels the previous request before anything else, so a late result from it is
            // dropped by the token checks in CreateSnapshot and DoCreateSnapshot.
            var token = RefreshCancellationToken();
            var root = GetListRoot(aTag);
            // The root value is the enum member's name, such as "featured". BrowseContainer later
            // reads kRoot back and converts it with Enum.Parse, so the stored string must stay an
            // exact EQobuzBrowseRoot name.
            var fakeRootDatum = iFactory.CreateContainer(null, kRoot, root.ToString(), root.ToString(), null, new ITag[0], null, null);
            // Featured, genres and My Qobuz produce static or genre menus to drill into. The other
            // roots go straight to a list, using the snapshot key as the path key sent to the
            // client. qobuzPicks and qobuzPlaylists share kEditorPicks but call the album client
            // and the playlist client respectively.
            switch (root)
            {
                case EQobuzBrowseRoot.featured:
                    ListFeatured(fakeRootDatum, token, aCallback);
                    break;
                case EQobuzBrowseRoot.genres:
                    ListGenres(fakeRootDatum, token, aCallback);
                    break;
                case EQobuzBrowseRoot.myQobuz:
                    ListMyQobuz(fakeRootDatum, token, aCallback);
                    break;
                case EQobuzBrowseRoot.newReleases:
                    CreateFeaturedAlbumsSnapshot(fakeRootDatum, kNewReleases, token, aCallback);
                    break;
                case EQobuzBrowseRoot.qobuzPlaylists:
                    CreateFeaturedPlaylistsSnapshot(fakeRootDatum, kEditorPicks, token, aCallback);
                    break;
                case EQobuzBrowseRoot.mostStreamed:
                    CreateFeaturedAlbumsSnapshot(fakeRootDatum, kMostStreamed, token, aCallback);
                    break;
                case EQobuzBrowseRoot.bestSellers:
                    CreateFeaturedAlbumsSnapshot(fakeRootDatum, kBestSellers, token, aCallback);
                    break;
                case EQobuzBrowseRoot.qobuzPicks:
                    CreateFeaturedAlbumsSnapshot(fakeRootDatum, kEditorPicks, token, aCallback);
                    break;
                case EQobuzBrowseRoot.pressAwards:
                    CreateFeaturedAlbumsSnapshot(fakeRootDatum, kPressAwards, token, aCallback);
                    break;
                default:
                    Do.Assert(false);
                    break;
            }
        }

        /// <summary>
        /// Tag references are compared one by one, and the first match decides the root. A tag that
        /// matches none of them trips the assertion.
        /// </summary>
        private EQobuzBrowseRoot GetListRoot(ITag aTag)
        {
            if (aTag == iTagManager.Browse.Featured)
            {
                return EQobuzBrowseRoot.featured;
            }
            else if (aTag == iTagManager.Browse.Genres)
            {
                return EQobuzBrowseRoot.genres;
            }
            else if (aTag == iTagManager.Browse.UserContent)
            {
                return EQobuzBrowseRoot.myQobuz;
            }
            else if (aTag == iTagManager.Browse.New)
            {
                return EQobuzBrowseRoot.newReleases;
            }
            else if (aTag == iTagManager.Browse.Playlists)
            {
                return EQobuzBrowseRoot.qobuzPlaylists;
            }
            else if (aTag == iTagManager.Browse.Popular)
            {
                return EQobuzBrowseRoot.mostStreamed;
            }
            else if (aTag == iTagManager.Browse.BestSellers)
            {
                return EQobuzBrowseRoot.bestSellers;
            }
            else if (aTag == iTagManager.Browse.EditorPicks)
            {
                return EQobuzBrowseRoot.qobuzPicks;
            }
            else if (aTag == iTagManager.Browse.Press)
            {
                return EQobuzBrowseRoot.pressAwards;
            }

            // The -1 cast matches no member, so List falls into its default branch and builds no
            // snapshot.
            Do.Assert(false);
            return (EQobuzBrowseRoot)(-1);
        }

        /// <summary>
        /// A fixed six-entry menu with no network call. Each entry carries kLevel1 set to a
        /// snapshot key under the synthetic featured root, so browsing one routes through
        /// BrowseContainer to BrowseDiscover.
        /// </summary>
        private void ListFeatured(IMediaDatum fakeRootDatum, CancellationToken token, Action aCallback)
        {
            CreateSnapshot<IMediaDatum>(
                aSnapshotFn: () => {
                    // Empty artwork string for every menu entry.
                    string artwork = "";
                    // Two entries share kEditorPicks. BrowseDiscover tells them apart by type
                    // tags: the entry tagged Playlist.Playlist lacks Audio.Album and goes to
                    // featured playlists, while the one tagged Audio.Album goes to featured
                    // albums.
                    var items = new List<IMediaDatum>
                    {
                        // Featured Albums
                        iFactory.CreateContainer(fakeRootDatum, kLevel1, kNewReleases,
                         iLocalisation.NewReleases,
                         artwork,
                         new[] { iTagManager.Container.Title, iTagManager.Audio.Album },
                         null, null),
                        iFactory.CreateContainer(fakeRootDatum, kLevel1, kEditorPicks,
                         iLocalisation.QobuzPlaylists,
                         artwork,
                         new[] { iTagManager.Container.Title, iTagManager.Playlist.Playlist },
                         null, new Dictionary<string, string>() { { nameof(EPlaylistType), EPlaylistType.Generic.ToString() } }),
                        iFactory.CreateContainer(fakeRootDatum, kLevel1, kMostStreamed,
                         iLocalisation.MostStreamed,
                         artwork,
                         new[] { iTagManager.Container.Title, iTagManager.Audio.Album},
                         null, null),
                        iFactory.CreateContainer(fakeRootDatum, kLevel1, kBestSellers,
                         iLocalisation.BestSellers,
                         artwork,
                         new[] { iTagManager.Container.Title, iTagManager.Audio.Album},
                         null, null),
                        iFactory.CreateContainer(fakeRootDatum, kLevel1, kEditorPicks,
                         iLocalisation.QobuzPicks,
                         artwork,
                         new[] { iTagManager.Container.Title, iTagManager.Audio.Album},
                         null, null),
                        iFactory.CreateContainer(fakeRootDatum, kLevel1, kPressAwards,
                         iLocalisation.PressAwards,
                         artwork,
                         new[] { iTagManager.Container.Title, iTagManager.Audio.Album},
                         null, null),
                    };
                    // An already completed task, so DoCreateSnapshot's continuation runs without
                    // waiting on the network. The identity factory below passes these prebuilt
                    // datums through unchanged.
                    return Task.FromResult<ISnapshot<IMediaDatum>>(new ListSnapshot<IMediaDatum>(items));
                },
                aFactoryFn: aDatum2 => aDatum2,
                favouritesToWatch: new ITag[] { },
                aCancellationToken: token,
                aCallback: CreateSnapshotCallback(aCallback));
        }

        /// <summary>
        /// Fetches the browsable genre list and turns each genre into a level-one container whose
        /// key value is the genre id. BrowseGenreLeafs later sends that id to the genre client.
        /// </summary>
        private void ListGenres(IMediaDatum fakeRootDatum, CancellationToken token, Action aCallback)
        {
            // One tag array shared by every genre container in the listing.
            var tags = new[] { iTagManager.Container.Title, iTagManager.Browse.Genres };
            CreateSnapshot<IGenre>(
                aSnapshotFn: () => iQobuzClientFactory.GenreClient.GetBrowseGenres(token),
                aFactoryFn: genre => iFactory.CreateContainer(fakeRootDatum, kLevel1, genre.Id.ToString(),
                     genre.Name,
                     string.Empty,
                     tags,
                     null, null),
                favouritesToWatch: new ITag[] { },
                aCancellationToken: token,
                aCallback: CreateSnapshotCallback(aCallback));

        }

        /// <summary>
        /// A fixed three-entry menu for the user's library. The level-one keys kFavourites,
        /// kPlaylist and kPurchased are the values that BrowseMyQobuz switches on.
        /// </summary>
        private void ListMyQobuz(IMediaDatum fakeRootDatum, CancellationToken token, Action aCallback)
        {
            CreateSnapshot<IMediaDatum>(
                aSnapshotFn: () => {
                    // The playlists entry carries an EPlaylistType of UserPlaylist in its
                    // properties, while the featured playlists entry carries Generic.
                    var items = new List<IMediaDatum>
                    {
                        iFactory.CreateContainer(fakeRootDatum, kLevel1, kFavourites,
                         iLocalisation.Favourites,
                         "",
                         new[] { iTagManager.Container.Title, iTagManager.System.Folder, iTagManager.Browse.Favourites },
                         null, null),
                        iFactory.CreateContainer(fakeRootDatum, kLevel1, kPlaylist,
                         iLocalisation.UserPlaylists,
                         "",
                         new[] { iTagManager.Container.Title, iTagManager.Playlist.Playlist, iTagManager.Browse.Sortable },
                         null, new Dictionary<string, string>() { { nameof(EPlaylistType), EPlaylistType.UserPlaylist.ToString() } }),
                        iFactory.CreateContainer(fakeRootDatum, kLevel1, kPurchased,
                         iLocalisation.Purchased,
                         "",
                         new[] { iTagManager.Container.Title, iTagManager.System.Folder, iTagManager.Browse.Purchased },
                         null, null)
                    };
                    return Task.FromResult<ISnapshot<IMediaDatum>>(new ListSnapshot<IMediaDatum>(items));
                },
                aFactoryFn: aDatum2 => aDatum2,
                favouritesToWatch: new ITag[] { },
                aCancellationToken: token,
                aCallback: CreateSnapshotCallback(aCallback));
        }

        /// <summary>
        /// Looks up a single artist or album by id, independent of the browse state. It uses the
        /// session token rather than a per-request one, and it neither touches snapshotAdapter nor
        /// calls any callback.
        /// </summary>
        public Task<IMediaDatum> FetchById(EFetchByIdType type, string id)
        {
            switch (type)
            {
                case EFetchByIdType.EFetchByIdArtist:
                    // NotOnCanceled means a cancelled lookup leaves the continuation cancelled, so
                    // the returned task ends cancelled rather than faulted.
                    return iQobuzClientFactory.ArtistClient
                        .GetArtist(id, iCancellationToken)
                        .ContinueWith(artistTask =>
                        {
                            // Rethrowing the base exception makes the returned task fault with the
                            // client's own exception instead of a nested AggregateException.
                            if (artistTask.IsFaulted)
                                throw artistTask.Exception.GetBaseException();
                            // Built with no parent datum, because the artist was reached by id
                            // rather than from a browse container.
                            return iFactory.CreateArtist(null, artistTask.Result);
                        }, iCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
                case EFetchByIdType.EFetchByIdAlbum:
                    return iQobuzClientFactory.AlbumClient
                        .GetAlbum(id, iCancellationToken)
                        .ContinueWith(albumTask =>
                        {
                            if (albumTask.IsFaulted)
                                throw albumTask.Exception.GetBaseException();
                            return iFactory.CreateAlbum(null, albumTask.Result);
                        }, iCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
                default:
                    Do.Assert("Unrecognised EFetchByIdType value");
                    return null;
            }
        }

        /// <summary>
        /// Routes a datum chosen by the user. Containers are menu nodes built by this session;
        /// anything else is an artist, album or playlist whose contents are fetched.
        /// fromTrackCollector only changes how artists are opened.
        /// </summary>
        public void Browse(IMediaDatum aDatum, Action aCallback, bool fromTrackCollector = false)
        {
            iWatchableThread.Assert();

            // As in List, this cancels the previous request, so only this browse's results reach
            // the adapter.
            var token = RefreshCancellationToken();

            if (iFactory.Support.GetDatumType(aDatum) == EDatumType.Container)
            {
                BrowseContainer(aDatum, token, aCallback);
            }
            else
            {
                BrowseLeafType(aDatum, token, aCallback, fromTrackCollector);
            }
        }

        /// <summary>
        /// Floating artist containers are checked first because they carry kArtist instead of the
        /// kRoot/kLevel1 path that every other container here is built with.
        /// </summary>
        private void BrowseContainer(IMediaDatum aDatum, CancellationToken token, Action aCallback)
        {
            if (iFactory.Support.Search(aDatum, kArtist) != null) // artistinfo datum (see CreateFloatingContainer invocations)
            {
                BrowseArtistContainer(aDatum, token, aCallback);
                return;
            }
            // kRoot and kLevel1 are required on every non-artist container. kLevel2 is null for a
            // first-level menu entry and set once a section inside it has been chosen.
            var root = iFactory.Support.Search(aDatum, kRoot);
            Do.Assert(root != null);
            var level1 = iFactory.Support.Search(aDatum, kLevel1);
            Do.Assert(level1 != null);
            var level2 = iFactory.Support.Search(aDatum, kLevel2);

            // Enum.Parse throws on a root string that is not a member name. The roots that List
            // sends straight to a list never reach this switch, so only these three appear.
            switch ((EQobuzBrowseRoot)Enum.Parse(typeof(EQobuzBrowseRoot), root))
            {
                case EQobuzBrowseRoot.featured:
                    BrowseDiscover(aDatum, level1, token, aCallback);
                    break;
                case EQobuzBrowseRoot.genres:
                       BrowseGenres(aDatum, level1, level2, token, aCallback);
                    break;
                case EQobuzBrowseRoot.myQobuz:
                    BrowseMyQobuz(aDatum, level1, level2, token, aCallback);
                    break;
                default:
                    Do.Assert(false);
                    break;
            }
        }

        /// <summary>
        /// Dispatches by type tag in a fixed order: artist, then album, then playlist. A datum with
        /// none of these tags gets no snapshot, so its callback never fires.
        /// </summary>
        private void BrowseLeafType(IMediaDatum aDatum, CancellationToken token, Action aCallback, bool fromTrackCollector = false)
        {
            if (aDatum.Type.Contains(iTagManager.Audio.Artist))
            {
                // async because some need to be populated with full artist data
                Task.Run(() =>
                {
                    // Stays the incoming datum unless it can be enriched, so non-MediaDatum
                    // artists are used as they are.
                    IMediaDatum maybeCachedArtistDatum = aDatum;

                    // Update Qobuz datum with Bio etc.
                    if (aDatum is MediaDatum buildableArtistDatum)
                    {
                        // Blocks on .Result, which is why this block runs inside Task.Run rather
                        // than on the watchable thread. A failed fetch faults the outer task and
                        // reaches OnError through the continuation below.
                        maybeCachedArtistDatum = FullyPopulateIncompleteArtistDatum(buildableArtistDatum).Result;
                    }

                    // A normal browse shows the five-section artist menu. CreateSnapshot schedules
                    // its own work onto the watchable thread, so calling it from this pool thread
                    // is allowed.
                    if (!fromTrackCollector)
                    {
                        CreateArtistContainers(maybeCachedArtistDatum, token, aCallback);
                        return;
                    }

                    // From the track collector the menu is skipped and the artist's albums are
                    // shown directly. The floating container stores the artist id under kArtist
                    // and kAlbums under kArtistInfo, which are the two values
                    // BrowseArtistContainer reads back.
                    var artistInfoDatum = iFactory.CreateFloatingContainer(
                           aDatum,
                           kArtist,
                           maybeCachedArtistDatum[iTagManager.Browse.Id].Value,
                           iLocalisation.Albums,
                           null,
                           new Dictionary<string, string>
                           {
                           { kArtistInfo, kAlbums }
                           },
                           new[] { iTagManager.Container.Title, iTagManager.Audio.Album });
                    BrowseArtistContainer(artistInfoDatum, token, aCallback);
                }).ContinueWith(t =>
                {
                    // Errors from a request that has since been superseded or cancelled are not
                    // reported.
                    if (!token.IsCancellationRequested) OnError(t.Exception);
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
            else if (aDatum.Type.Contains(iTagManager.Audio.Album))
            {
                // Favourites are watched for both album and track collections, so a change to
                // either reloads this track list.
                var tags = new[] { iTagManager.Audio.Album, iTagManager.Audio.Track };
                CreateSnapshot<ITrack>(
                    aSnapshotFn: () => iQobuzClientFactory.AlbumClient.GetAlbumTracks(iFactory.Support.GetKeyId(aDatum), token),
                    aFactoryFn: t => iFactory.CreateTrack(aDatum, t),
                    favouritesToWatch: tags,
                    aCancellationToken: token,
                    aCallback: CreateSnapshotCallback(aCallback));
            }
            else if (aDatum.Type.Contains(iTagManager.Playlist.Playlist))
            {
                // Only track favourites are watched for a playlist's contents.
                var tags = new[] { iTagManager.Audio.Track };

                //In order to match local sorting options Track alone is a task when deciding to sort or not
                var playListTrackSortOptions = new Dictionary<ITag, SortingDelegate<IMediaDatum>>
                {
                    { iTagManager.Playlist.Track, null}, //Plist track info match qobuz track tag, so .Audio for track order and plist for off
                    {iTagManager.Audio.Track, ContentSorters.OrderByTrack},
                    {iTagManager.Audio.Artist, ContentSorters.OrderByArtist},
                    { iTagManager.Audio.Album, ContentSorters.OrderByAlbum},
                    { iTagManager.Audio.Published, ContentSorters.OrderByDateReleased}

                };

                // Unlike the album branch, this one uses a sortable callback that opens in
                // playlist order, with Playlist.Track as the default sort.
                CreateSnapshot<ITrack>(
                    aSnapshotFn: () => iQobuzClientFactory.PlaylistClient.GetPlaylistTracks(iFactory.Support.GetKeyId(aDatum), token),
                    aFactoryFn: aTrack => iFactory.CreateTrack(aDatum, aTrack, false),
                    favouritesToWatch: tags,
                    aCancellationToken: token,
                    aCallback: CreateSortableSnapshotCallback(aCallback, iTagManager.Playlist.Track, playListTrackSortOptions));
            }
        }
        /// <summary>
        /// The section's type tags decide between albums and playlists. level1 is the snapshot key,
        /// such as kNewReleases, sent to the client as the path key.
        /// </summary>
        private void BrowseDiscover(IMediaDatum aDatum, string level1, CancellationToken token, Action aCallback)
        {
            if (aDatum.Type.Contains(iTagManager.Audio.Album))
            {
                CreateFeaturedAlbumsSnapshot(aDatum, level1, token, aCallback);
            }
            else
            {
                CreateFeaturedPlaylistsSnapshot(aDatum, level1, token, aCallback);
            }
        }

        /// <summary>
        /// A null level2 means the genre itself was opened, so its section menu is built. Once a
        /// section is chosen, level1 still holds the genre id and is passed along as such.
        /// </summary>
        private void BrowseGenres(IMediaDatum aDatum, string level1, string level2, CancellationToken token, Action aCallback)
        {
            if (level2 == null)
            {
                CreateGenreSections(aDatum, token, aCallback);
            }
            else
            {
                BrowseGenreLeafs(aDatum, level1, token, aCallback);
            }
        }

        /// <summary>
        /// Builds five sections under the chosen genre, each tagged with a level2 key. The artist
        /// section uses EDatumType.Artist.ToString() as its key, and BrowseGenreLeafs compares
        /// against that same string.
        /// </summary>
        private void CreateGenreSections(IMediaDatum aDatum, CancellationToken token, Action aCallback)
        {
            string artwork = string.Empty;

            CreateSnapshot<IMediaDatum>(
                aSnapshotFn: () => {
                    var items = new List<IMediaDatum>
                    {

                        iFactory.CreateContainer(aDatum, kLevel2, kNewReleases,
                         iLocalisation.NewReleases,
                         artwork,
                         new[] { iTagManager.Container.Title, iTagManager.Audio.Album },
                         null, null),
                        iFactory.CreateContainer(aDatum, kLevel2, kPlaylists,
                         iLocalisation.PlaylistTab,
                         artwork,
                         new[] { iTagManager.Container.Title, iTagManager.Audio.Playlist },
                         null, null),
                        iFactory.CreateContainer(aDatum, kLevel2, kPressAwards,
                         iLocalisation.PressAwards,
                         artwork,
                         new[] { iTagManager.Container.Title, iTagManager.Audio.Album },
                         null, null),
                        iFactory.CreateContainer(aDatum, kLevel2, EDatumType.Artist.ToString(),
                         iLocalisation.ArtistTab,
                         artwork,
                         new[] { iTagManager.Container.Title, iTagManager.Audio.Artist },
                         null, null),
                        iFactory.CreateContainer(aDatum, kLevel2, kTopAlbums,
                         iLocalisation.TopAlbums,
                         artwork,
                         new[] { iTagManager.Container.Title, iTagManager.Audio.Album },
                         null, null),
                    };
                    return Task.FromResult<ISnapshot<IMediaDatum>>(new ListSnapshot<IMediaDatum>(items));
                },
                aFactoryFn: aDatum2 => aDatum2,
                favouritesToWatch: new ITag[] { },
                aCancellationToken: token,
                aCallback: CreateSnapshotCallback(aCallback));
        }

        /// <summary>
        /// Mutates the given datum in place and returns the same instance. It makes no request when
        /// both biography tags are already present. Otherwise it fetches the artist by the datum's
        /// Browse.Id and adds only the biography parts that are missing, plus related artist ids.
        /// </summary>
        private async Task<IMediaDatum> FullyPopulateIncompleteArtistDatum(MediaDatum datum)
        {
            // A fresh TagManager supplies the biography tags, while the id lookup below uses the
            // injected iTagManager.
            var tagManager = new TagManager(); //assuming this is cheap. if not, make static

            // A tag counts as present only if it exists and has a non-null value, so an existing
            // tag holding null still triggers a fetch.
            var datumHasBioSummary = datum[tagManager.Audio.ArtistBiographySummary]?.Value != null;
            var datumHasBioContent = datum[tagManager.Audio.ArtistBiographyContent]?.Value != null;

            if (datumHasBioSummary && datumHasBioContent) return datum; // early exit for speed.

            // Runs on the session token, so a newer Browse does not cancel it; only cancelling the
            // whole session does.
            var artist = (await iQobuzClientFactory.ArtistClient.GetArtist(datum[iTagManager.Browse.Id].Value, iCancellationToken));
            // Each biography part is added only if the server supplied it and the datum lacked it,
            // so values already on the datum are never overwritten.
            if (artist != null)
            {
                if (artist.Biography?.Summary != null && !datumHasBioSummary)
                    datum.AddArtistBiographySummaryTag(artist.Biography.Summary);
            }

            if (artist != null)
            {
                if (artist.Biography?.Content != null && !datumHasBioContent)
                {
                    datum.AddArtistBiographyContentTag(artist.Biography.Content);
                }
            }

            // there's a chance this wont exist in the API version (V3.3.10)
            // but it will if we've navigated there from the local or globalplayer bio (bios are supplied from the local db (which is supplied from the codestream))
            if (artist != null) datum.AddRelatedArtistIDs(artist.SimilarArtistIds);

            // Returned even when the fetch gave no artist, in which case the datum is unchanged.
            return datum;
        }

        /// <summary>
        /// Builds the artist's five-entry section menu with no network call. Every entry is a
        /// floating container holding the artist id under kArtist and a section name under
        /// kArtistInfo, so BrowseContainer sends it to BrowseArtistContainer.
        /// </summary>
        private void CreateArtistContainers(IMediaDatum aDatum, CancellationToken token, Action aCallback)
        {
            // Each section reuses the artist's artwork, and this is null when the datum has no
            // artwork tag.
            string artwork = aDatum[iTagManager.Container.Artwork]?.Value;
            var artistKeyName = iFactory.Support.IdKeyName(EDatumType.Artist);
            // Read through the factory's id key name for artists rather than kArtist, because the
            // datum here is an artist item and not a floating container.
            var artistId = iFactory.Support.Search(aDatum, artistKeyName);
            CreateSnapshot<IMediaDatum>(
                aSnapshotFn: () => {
                    // Top tracks, albums and appears-on are tagged Browse.Sortable, while latest
                    // release and suggestions are not. Those three get sortable callbacks in
                    // BrowseArtistContainer.
                    var items = new List<IMediaDatum>
                    {
                        iFactory.CreateFloatingContainer(aDatum,
                         kArtist,
                         artistId,
                         iLocalisation.TopTracks,
                         artwork,
                         new Dictionary<string, string>
                         {
                         { kArtistInfo, kTopTracks }
                         },
                         new[] { iTagManager.Container.Title, iTagManager.Audio.Track, iTagManager.Browse.Sortable }),

                        iFactory.CreateFloatingContainer(aDatum,
                         kArtist,
                         artistId,
                         iLocalisation.LatestRelease,
                         artwork,
                         new Dictionary<string, string>
                         {
                         { kArtistInfo, kLatestRelease }
                         },
                         new[] { iTagManager.Container.Title, iTagManager.Audio.Album }),

                        iFactory.CreateFloatingContainer(aDatum,
                         kArtist,
                         artistId,
                         iLocalisation.Albums,
                         artwork,
                         new Dictionary<string, string>
                         {
                         { kArtistInfo, kAlbums }
                         },
                         new[] { iTagManager.Container.Title, iTagManager.Audio.Album, iTagManager.Browse.Sortable}),

                        iFactory.CreateFloatingContainer(aDatum,
                         kArtist,
                         artistId,
                         iLocalisation.AppearsOn,
                         artwork,
                         new Dictionary<string, string>
                         {
                         { kArtistInfo, kAppearsOn }
                         },
                         new[] { iTagManager.Container.Title, iTagManager.Audio.Track, iTagManager.Browse.Sortable }),

                        iFactory.CreateFloatingContainer(aDatum,
                         kArtist,
                         artistId,
                         iLocalisation.ArtistSuggestions,
                         artwork,
                         new Dictionary<string, string>
                         {
                         { kArtistInfo, kArtistSuggestions }
                         },
                         new[] { iTagManager.Container.Title, iTagManager.Audio.Artist }),
                    };

                    return Task.FromResult<ISnapshot<IMediaDatum>>(new ListSnapshot<IMediaDatum>(items));
                },
                aFactoryFn: aDatum2 => aDatum2,
                favouritesToWatch: new ITag[] { },
                aCancellationToken: token,
                aCallback: CreateSnapshotCallback(aCallback));
        }

        /// <summary>
        /// Opens one section of the artist menu. The section name under kArtistInfo picks the
        /// client call. A name outside the five cases creates no snapshot, so the callback never
        /// fires.
        /// </summary>
        private void BrowseArtistContainer(IMediaDatum aDatum, CancellationToken token, Action aCallback)
        {
            // uint.Parse throws on a missing or non-numeric id. For example, "12345" becomes
            // 12345u and is passed to every artist client call below.
            var artistId = uint.Parse(iFactory.Support.Search(aDatum, kArtist));
            var level2 = iFactory.Support.Search(aDatum, kArtistInfo, true); //use 3rd key
            // Popular is the default sort for every sortable section. It is mapped to a null
            // delegate, and each case then adds its own sorters through the indexer.
            var defaultSort = iTagManager.Browse.Popular;
            var playListTrackSortOptions = new Dictionary<ITag, SortingDelegate<IMediaDatum>>
            {
                { defaultSort, null}
            };
            // For example, kArtistInfo "top-tracks" selects GetArtistTopTracks with track, album
            // and release-date sorting, while "artist-suggestions" gets no sorting at all.
            switch (level2)
            {
                case kLatestRelease:
                    {
                        var tags = new[] { iTagManager.Audio.Album };
                        CreateSnapshot<IAlbum>(
                            aSnapshotFn: () => iQobuzClientFactory.ArtistClient.GetArtistLastRelease(artistId, token),
                            aFactoryFn: aItem => iFactory.CreateAlbum(aDatum, aItem),
                            favouritesToWatch: tags,
                            aCancellationToken: token,
                            aCallback: CreateSnapshotCallback(aCallback));
                        break;
                    }
                case kTopTracks:
                    {
                        var tags = new[] { iTagManager.Audio.Track };

                        playListTrackSortOptions[iTagManager.Audio.Track] = ContentSorters.OrderByTrack;
                        playListTrackSortOptions[iTagManager.Audio.Album] = ContentSorters.OrderByAlbum;
                        playListTrackSortOptions[iTagManager.Audio.Published] = ContentSorters.OrderByDateReleased;

                        CreateSnapshot<ITrack>(
                            aSnapshotFn: () => iQobuzClientFactory.ArtistClient.GetArtistTopTracks(artistId, token),
                            aFactoryFn: aItem => iFactory.CreateTrack(aDatum, aItem),
                            favouritesToWatch: tags,
                            aCancellationToken: token,
                            aCallback: CreateSortableSnapshotCallback(aCallback, defaultSort, playListTrackSortOptions));
                        break;
                    }
                case kAlbums:
                    {
                        var tags = new[] { iTagManager.Audio.Album };

                        playListTrackSortOptions[iTagManager.Audio.Album] = ContentSorters.OrderByAlbum;
                        playListTrackSortOptions[iTagManager.Audio.Published] = ContentSorters.OrderByDateReleased;

                        CreateSnapshot<IAlbum>(
                             aSnapshotFn: () => iQobuzClientFactory.ArtistClient.GetArtistAlbums(artistId, token),
                             aFactoryFn: aItem => iFactory.CreateAlbum(aDatum, aItem),
                             favouritesToWatch: tags,
                             aCancellationToken: token,
                             aCallback: CreateSortableSnapshotCallback(aCallback, defaultSort, playListTrackSortOptions));
                        break;
                    }
                case kAppearsOn:
                    {
                        var tags = new[] { iTagManager.Audio.Track };

                        playListTrackSortOptions[iTagManager.Audio.Track] = ContentSorters.OrderByTrack;
                        playListTrackSortOptions[iTagManager.Audio.Album] = ContentSorters.OrderByAlbum;
                        playListTrackSortOptions[iTagManager.Audio.Published] = ContentSorters.OrderByDateReleased;

                        CreateSnapshot<ITrack>(
                            aSnapshotFn: () => iQobuzClientFactory.ArtistClient.GetTracksAppearsOn(artistId, token),
                            aFactoryFn: aItem => iFactory.CreateTrack(aDatum, aItem),
                            favouritesToWatch: tags,
                            aCancellationToken: token,
                            aCallback: CreateSortableSnapshotCallback(aCallback, defaultSort, playListTrackSortOptions));
                        break;
                    }

                // Suggested artists watch artist favourites, so adding one to favourites reloads
                // this list.
                case kArtistSuggestions:
                    {
                        var tags = new[] { iTagManager.Audio.Artist };
                        CreateSnapshot<IArtist>(
                            aSnapshotFn: () => iQobuzClientFactory.ArtistClient.GetSimiliarArtists(artistId, token),
                            aFactoryFn: aItem => iFactory.CreateArtist(aDatum, aItem),
                            favouritesToWatch: tags,
                            aCancellationToken: token,
                            aCallback: CreateSnapshotCallback(aCallback));

                        break;
                    }
            }
        }

        /// <summary>
        /// genreId is the level1 value, which is the genre id set in ListGenres. The level2 key
        /// picks which genre list to fetch, and a key matching no branch creates no snapshot.
        /// </summary>
        private void BrowseGenreLeafs(IMediaDatum aDatum, string genreId, CancellationToken token, Action aCallback)
        {
            // This is the section key written by CreateGenreSections.
            var leafType = iFactory.Support.Search(aDatum, kLevel2);

            // Thrown synchronously on the caller's thread inside Browse, not routed through
            // OnError.
            if (string.IsNullOrEmpty(leafType))
            {
                throw new Exception("Unknown genre leaf.");
            }

            // Most branches watch the favourites collection of their item type. Playlists watch
            // none, so favourites changes never reload a genre playlist list.
            if (leafType == kNewReleases)
            {
                var tags = new[] { iTagManager.Audio.Album };
                CreateSnapshot<IAlbum>(
                    aSnapshotFn: () => iQobuzClientFactory.GenreClient.GetNewReleasesByGenre(genreId, token),
                    aFactoryFn: aItem => iFactory.CreateAlbum(aDatum, aItem),
                    favouritesToWatch: tags,
                    aCancellationToken: token,
                    aCallback: CreateSnapshotCallback(aCallback));
            }
            else if (leafType == kPlaylists)
            {
                CreateSnapshot<IPlaylist>(
                    aSnapshotFn: () => iQobuzClientFactory.GenreClient.GetPlaylistsByGenre(genreId, token),
                    aFactoryFn: aItem => iFactory.CreatePlaylist(aDatum, aItem),
                    favouritesToWatch: new ITag[0],
                    aCancellationToken: token,
                    aCallback: CreateSnapshotCallback(aCallback));
            }
            else if (leafType == kPressAwards)
            {
                var tags = new[] { iTagManager.Audio.Album };
                CreateSnapshot<IAlbum>(
                    aSnapshotFn: () => iQobuzClientFactory.GenreClient.GetPressAwardsByGenre(genreId, token),
                    aFactoryFn: aItem => iFactory.CreateAlbum(aDatum, aItem),
                    favouritesToWatch: tags,
                    aCancellationToken: token,
                    aCallback: CreateSnapshotCallback(aCallback));
            }
            else if (leafType == EDatumType.Artist.ToString())
            {
                var tags = new[] { iTagManager.Audio.Artist };
                CreateSnapshot<IArtist>(
                    aSnapshotFn: () => iQobuzClientFactory.GenreClient.GetArtistsByGenre(genreId, token),
                    aFactoryFn: aItem => iFactory.CreateArtist(aDatum, aItem),
                    favouritesToWatch: tags,
                    aCancellationToken: token,
                    aCallback: CreateSnapshotCallback(aCallback));
            }
            else if (leafType == kTopAlbums)
            {
                var tags = new[] { iTagManager.Audio.Album };
                CreateSnapshot<IAlbum>(
                    aSnapshotFn: () => iQobuzClientFactory.GenreClient.GetTopAlbumsByGenre(genreId, token),
                    aFactoryFn: aItem => iFactory.CreateAlbum(aDatum, aItem),
                    favouritesToWatch: tags,
                    aCancellationToken: token,
                    aCallback: CreateSnapshotCallback(aCallback));
            }
        }

        /// <summary>
        /// level1 is the My Qobuz entry key from ListMyQobuz. Favourites and purchases have a
        /// second section level; the playlists entry lists directly.
        /// </summary>
        private void BrowseMyQobuz(IMediaDatum aDatum, string level1, string level2, CancellationToken token, Action aCallback)
        {


            switch (level1)
            {
                case kFavourites:
                    BrowseFavourites(aDatum, level2, token, aCallback);
                    break;
                case kPlaylist:
                    BrowseUserPlaylists(aDatum, token, aCallback);
                    break;
                case kPurchased:
                    BrowsePurchased(aDatum, level2, token, aCallback);
                    break;
                default:
                    Do.Assert(false);
                    break;
            }
        }

        /// <summary>
        /// A null level2 shows the four favourite sections. Otherwise the section's type tags pick
        /// the list in BrowseFavouriteLeafs.
        /// </summary>
        private void BrowseFavourites(IMediaDatum aDatum, string level2, CancellationToken token, Action aCallback)
        {
            if (level2 == null)
            {
                CreateFavouriteSections(aDatum, token, aCallback);
            }
            else
            {
                BrowseFavouriteLeafs(aDatum, token, aCallback);
            }
        }

        /// <summary>
        /// Each section is tagged Browse.Sortable and Browse.Favourites along with exactly one of
        /// album, artist, playlist or track, which is the tag BrowseFavouriteLeafs dispatches on.
        /// </summary>
        private void CreateFavouriteSections(IMediaDatum aDatum, CancellationToken token, Action aCallback)
        {
            string artwork = string.Empty;

            CreateSnapshot<IMediaDatum>(
                aSnapshotFn: () => {
                    var items = new List<IMediaDatum>
                    {
                        iFactory.CreateContainer(aDatum, kLevel2, kAlbum,
                         iLocalisation.AlbumTab,
                         artwork,
                         new[] { iTagManager.Container.Title, iTagManager.Audio.Album, iTagManager.Browse.Sortable, iTagManager.Browse.Favourites  },
                         null, null),
                        iFactory.CreateContainer(aDatum, kLevel2, kArtist,
                         iLocalisation.ArtistTab,
                         artwork,
                         new[] { iTagManager.Container.Title, iTagManager.Audio.Artist, iTagManager.Browse.Sortable, iTagManager.Browse.Favourites },
                         null, null),
                        iFactory.CreateContainer(aDatum, kLevel2, kPlaylist,
                         iLocalisation.PlaylistTab,
                         artwork,
                         new[] { iTagManager.Container.Title, iTagManager.Audio.Playlist, iTagManager.Browse.Sortable, iTagManager.Browse.Favourites },
                         null, new Dictionary<string, string>() { { nameof(EPlaylistType), EPlaylistType.Generic.ToString() } }),
                        iFactory.CreateContainer(aDatum, kLevel2, kTrack,
                         iLocalisation.TrackTab,
                         artwork,
                         new[] { iTagManager.Container.Title, iTagManager.Audio.Track, iTagManager.Browse.Sortable, iTagManager.Browse.Favourites},
                         null, null),
                    };

                    return Task.FromResult<ISnapshot<IMediaDatum>>(new ListSnapshot<IMediaDatum>(items));
                },
                aFactoryFn: aDatum2 => aDatum2,
                favouritesToWatch: new ITag[] { },
                aCancellationToken: token,
                aCallback: CreateSnapshotCallback(aCallback));
        }

        /// <summary>
        /// Every branch opens ordered by FavouritedAt, mapped to a null delegate, and adds the
        /// sorters that suit its item type. Add is safe because each branch adds only keys that
        /// differ from FavouritedAt and from each other. Tags are checked in the order artist,
        /// album, playlist, track.
        /// </summary>
        private void BrowseFavouriteLeafs(IMediaDatum aDatum, CancellationToken token, Action aCallback)
        {
            var defaultSortOrder = iTagManager.Audio.FavouritedAt;
            var sortOptions = new Dictionary<ITag, SortingDelegate<IMediaDatum>>
            {
                // Strings of "local" file sorting options applicable for qobuz favourite content, everything else goes with plist
                { defaultSortOrder, null} // because the main album sort's by A-Z then dates (for regional differences) - while users dont want this for qobuz
            };
            // The favourites watch matches the listed type, so removing a favourite artist
            // elsewhere reloads this list.
            if (aDatum.Type.Contains(iTagManager.Audio.Artist))
            {
                var tags = new[] { iTagManager.Audio.Artist };
                sortOptions.Add(iTagManager.Audio.Artist, ContentSorters.OrderByArtist);

                CreateSnapshot<IArtist>(
                    aSnapshotFn: () => iQobuzClientFactory.FavouriteClient.GetUserFavouriteArtists(token),
                    aFactoryFn: aItem => iFactory.CreateArtist(aDatum, aItem),
                    favouritesToWatch: tags,
                    aCancellationToken: token,
                    aCallback: CreateSortableSnapshotCallback(aCallback, defaultSortOrder, sortOptions));
            }
            else if (aDatum.Type.Contains(iTagManager.Audio.Album))
            {
                var tags = new[] { iTagManager.Audio.Album };

                sortOptions.Add(iTagManager.Audio.Album, ContentSorters.OrderByAlbum);
                sortOptions.Add(iTagManager.Audio.Artist, ContentSorters.OrderByArtist);
                sortOptions.Add(iTagManager.Audio.Published, ContentSorters.OrderByDateReleased);

                CreateSnapshot<IAlbum>(
                    aSnapshotFn: () => iQobuzClientFactory.FavouriteClient.GetUserFavouriteAlbums(token),
                    aFactoryFn: aItem => iFactory.CreateAlbum(aDatum, aItem),
                    favouritesToWatch: tags,
                    aCancellationToken: token,
                    aCallback: CreateSortableSnapshotCallback(aCallback, defaultSortOrder, sortOptions));
            }
            else if (aDatum.Type.Contains(iTagManager.Audio.Playlist))
            {
                var tags = new[] { iTagManager.Audio.Playlist };

                //playlist don't match local tags but because the sorting (when on) is applied after the initial req, we can leave
                sortOptions.Add(iTagManager.Playlist.LastModified, ContentSorters.OrderByPlaylistLastModified);
                // These playlist sorters are keyed by Playlist tags rather than Audio tags, as the
                // comment above explains.
                sortOptions.Add(iTagManager.Playlist.Created, ContentSorters.OrderByPlaylistDateCreated);
                sortOptions.Add(iTagManager.Playlist.PlaylistTitle, ContentSorters.OrderByPlaylistName);

                CreateSnapshot<IPlaylist>(
                    aSnapshotFn: () => iQobuzClientFactory.FavouriteClient.GetUserFavouritePlaylists(token),
                    aFactoryFn: aItem => iFactory.CreatePlaylist(aDatum, aItem),
                    favouritesToWatch: tags,
                    aCancellationToken: token,
                    aCallback: CreateSortableSnapshotCallback(aCallback, defaultSortOrder, sortOptions));
            }
            else if (aDatum.Type.Contains(iTagManager.Audio.Track))
            {
                var tags = new[] { iTagManager.Audio.Track };

                sortOptions.Add(iTagManager.Audio.Track, ContentSorters.OrderByTrack);
                sortOptions.Add(iTagManager.Audio.Album, ContentSorters.OrderByAlbum);
                sortOptions.Add(iTagManager.Audio.Artist, ContentSorters.OrderByArtist);
                sortOptions.Add(iTagManager.Audio.Published, ContentSorters.OrderByDateReleased);

                CreateSnapshot<ITrack>(
                    aSnapshotFn: () => iQobuzClientFactory.FavouriteClient.GetUserFavouriteTracks(token),
                    aFactoryFn: aItem => iFactory.CreateTrack(aDatum, aItem),
                    favouritesToWatch: tags,
                    aCancellationToken: token,
                    aCallback: CreateSortableSnapshotCallback(aCallback, defaultSortOrder, sortOptions));
            }

        }


        /// <summary>
        /// Unlike the other sortable lists, the default order here has a real sorter, creation
        /// date, rather than a null delegate.
        /// </summary>
        private void BrowseUserPlaylists(IMediaDatum aDatum, CancellationToken token, Action aCallback)
        {
            // No favourites are watched. Changes still arrive through the playlist-changed
            // subscription that CreateSnapshot sets up for every listing.
            var defaultSortOrder = iTagManager.Playlist.Created;
            var sortOptions = new Dictionary<ITag, SortingDelegate<IMediaDatum>>()
            {
                { defaultSortOrder, ContentSorters.OrderByPlaylistDateCreated},
                { iTagManager.Playlist.LastModified, ContentSorters.OrderByPlaylistLastModified},
                { iTagManager.Playlist.PlaylistTitle, ContentSorters.OrderByPlaylistName}
            };

            CreateSnapshot<IPlaylist>(
                aSnapshotFn: () => iQobuzClientFactory.PlaylistClient.GetUserPlaylists(token),
                aFactoryFn: aItem => iFactory.CreatePlaylist(aDatum, aItem),
                favouritesToWatch: new ITag[0],
                aCancellationToken: token,
                aCallback: CreateSortableSnapshotCallback(aCallback, defaultSortOrder, sortOptions));
        }

        /// <summary>
        /// Same two-level pattern as favourites: a null level2 gives the sections, and otherwise
        /// the leaf list is fetched.
        /// </summary>
        private void BrowsePurchased(IMediaDatum aDatum, string level2, CancellationToken token, Action aCallback)
        {
            if (level2 == null)
            {
                CreatePurchasedSections(aDatum, token, aCallback);
            }
            else
            {
                BrowsePurchasedLeafs(aDatum, token, aCallback);
            }

        }

        /// <summary>
        /// The section keys are EDatumType names, but BrowsePurchasedLeafs dispatches on the type
        /// tags, album or track, not on these keys.
        /// </summary>
        private void CreatePurchasedSections(IMediaDatum aDatum, CancellationToken token, Action aCallback)
        {
            string artwork = "";
            CreateSnapshot<IMediaDatum>(
                aSnapshotFn: () => {
                    var items = new List<IMediaDatum>
                    {
                        iFactory.CreateContainer(aDatum, kLevel2, EDatumType.Album.ToString(),
                         iLocalisation.AlbumTab,
                         artwork,
                         new[] { iTagManager.Container.Title, iTagManager.Audio.Album, iTagManager.Browse.Sortable },
                         null, null),
                        iFactory.CreateContainer(aDatum, kLevel2, EDatumType.Track.ToString(),
                         iLocalisation.TrackTab,
                         artwork,
                         new[] { iTagManager.Container.Title, iTagManager.Audio.Track, iTagManager.Browse.Sortable},
                         null, null)
                    };

                    return Task.FromResult<ISnapshot<IMediaDatum>>(new ListSnapshot<IMediaDatum>(items));
                },
                aFactoryFn: aDatum2 => aDatum2,
                favouritesToWatch: new ITag[] { },
                aCancellationToken: token,
                aCallback: CreateSnapshotCallback(aCallback));
        }

        /// <summary>
        /// Opens in purchase-date order, mapped to a null delegate. Albums and tracks then add
        /// their own sorters, and a section with neither tag gets no snapshot.
        /// </summary>
        private void BrowsePurchasedLeafs(IMediaDatum aDatum, CancellationToken token, Action aCallback)
        {
            var defaultSortOrder = iTagManager.Audio.PurchasedAt;
            var sortOptions = new Dictionary<ITag, SortingDelegate<IMediaDatum>>() {
                { iTagManager.Audio.PurchasedAt, null},
            };

            if (aDatum.Type.Contains(iTagManager.Audio.Album))
            {
                var tags = new[] { iTagManager.Audio.Album };

                sortOptions.Add(iTagManager.Audio.Album, ContentSorters.OrderByAlbum);
                sortOptions.Add(iTagManager.Audio.Artist, ContentSorters.OrderByArtist);
                sortOptions.Add(iTagManager.Audio.Published, ContentSorters.OrderByDateReleased);

                CreateSnapshot<IAlbum>(
                    aSnapshotFn: () => iQobuzClientFactory.PurchaseClient.GetPurchasedAlbums(token),
                    aFactoryFn: aItem => iFactory.CreateAlbum(aDatum, aItem),
                    favouritesToWatch: tags,
                    aCancellationToken: token,
                    aCallback: CreateSortableSnapshotCallback(aCallback, defaultSortOrder, sortOptions));
            }
            else if (aDatum.Type.Contains(iTagManager.Audio.Track))
            {
                var tags = new[] { iTagManager.Audio.Track };

                sortOptions.Add(iTagManager.Audio.Track, ContentSorters.OrderByTrack);
                sortOptions.Add(iTagManager.Audio.Artist, ContentSorters.OrderByArtist);
                sortOptions.Add(iTagManager.Audio.Album, ContentSorters.OrderByAlbum);
                sortOptions.Add(iTagManager.Audio.Published, ContentSorters.OrderByDateReleased);

                CreateSnapshot<ITrack>(
                    aSnapshotFn: () => iQobuzClientFactory.PurchaseClient.GetPurchasedTracks(token),
                    aFactoryFn: aItem => iFactory.CreateTrack(aDatum, aItem),
                    favouritesToWatch: tags,
                    aCancellationToken: token,
                    aCallback: CreateSortableSnapshotCallback(aCallback, defaultSortOrder, sortOptions));
            }
        }

        /// <summary>
        /// Shared by List and BrowseDiscover. pathKey is a snapshot key such as kMostStreamed, sent
        /// unchanged to GetFeaturedAlbums.
        /// </summary>
        private void CreateFeaturedAlbumsSnapshot(IMediaDatum datum, string pathKey, CancellationToken token, Action aCallback)
        {
            var tags = new[] { iTagManager.Audio.Album };
            CreateSnapshot<IAlbum>(
                aSnapshotFn: () => iQobuzClientFactory.AlbumClient.GetFeaturedAlbums(pathKey, token),
                aFactoryFn: aItem => iFactory.CreateAlbum(datum, aItem),
                favouritesToWatch: tags,
                aCancellationToken: token,
                aCallback: CreateSnapshotCallback(aCallback));
        }

        /// <summary>
        /// Playlists watch no favourites collection, unlike the album variant, which watches album
        /// favourites.
        /// </summary>
        private void CreateFeaturedPlaylistsSnapshot(IMediaDatum datum, string pathKey, CancellationToken token, Action aCallback)
        {
            CreateSnapshot<IPlaylist>(
               aSnapshotFn: () => iQobuzClientFactory.PlaylistClient.GetFeaturedPlaylists(pathKey, token),
               aFactoryFn: aItem => iFactory.CreatePlaylist(datum, aItem),
               favouritesToWatch: new ITag[0],
               aCancellationToken: token,
               aCallback: CreateSnapshotCallback(aCallback));
        }

        /// <summary>
        /// Write-only. Errors are delivered on the watchable thread via OnError, and only while the
        /// session is not disposed.
        /// </summary>
        public Action<Exception> Error
        {
            set
            {
                iErrorAction = value;
            }
        }

        /// <summary>
        /// Cancels the previous request before replacing its source, so any work holding the old
        /// token sees cancellation. Linking to the session token means disposing the session also
        /// cancels the new request.
        /// </summary>
        CancellationToken RefreshCancellationToken()
        {
            if (iCancellationTokenSource != null)
            {
                iCancellationTokenSource.Cancel();
                iCancellationTokenSource.Dispose();
            }
            iCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(iCancellationToken);
            return iCancellationTokenSource.Token;
        }

        /// <summary>
        /// Search entry point. The tag picks the search kind, and each result type is turned into
        /// datums with no parent. An unrecognised tag still refreshes the token, cancelling the
        /// previous listing, but creates nothing, so the callback never fires.
        /// </summary>
        public void Match(ITag aTag, string aValue, Action aCallback)
        {
            iWatchableThread.Assert();
            var token = RefreshCancellationToken();
            // The searched tag is also the favourites collection watched, so favouriting a found
            // track reloads a track search.
            var favouritesToWatch = new[] { aTag };
            // Top results come back as dynamic items of mixed kinds and are converted by
            // CreateDatumFromDynamicItem.
            if (aTag.Equals(iTagManager.Audio.Top))
            {
                CreateSnapshot<IItem>(
                    aSnapshotFn: () => iQobuzClientFactory.MostPopularClient.SearchMostPopular(aValue, token),
                    aFactoryFn: t => iFactory.CreateDatumFromDynamicItem(t),
                    favouritesToWatch: favouritesToWatch,
                    aCancellationToken: token,
                    aCallback: CreateSnapshotCallback(aCallback));
            }
            else if (aTag.Equals(iTagManager.Audio.Track))
            {
                CreateSnapshot<ITrack>(
                    aSnapshotFn: () => iQobuzClientFactory.TrackClient.SearchTracks(aValue, token),
                    aFactoryFn: t => iFactory.CreateTrack(null, t),
                    favouritesToWatch: favouritesToWatch,
                    aCancellationToken: token,
                    aCallback: CreateSnapshotCallback(aCallback));
            }
            else if (aTag.Equals(iTagManager.Audio.Album))
            {
                CreateSnapshot<IAlbum>(
                    aSnapshotFn: () => iQobuzClientFactory.AlbumClient.SearchAlbums(aValue, token),
                    aFactoryFn: a => iFactory.CreateAlbum(null, a),
                    favouritesToWatch: favouritesToWatch,
                    aCancellationToken: token,
                    aCallback: CreateSnapshotCallback(aCallback));
            }
            else if (aTag.Equals(iTagManager.Audio.Artist))
            {
                CreateSnapshot<IArtist>(
                    aSnapshotFn: () => iQobuzClientFactory.ArtistClient.SearchArtists(aValue, token),
                    aFactoryFn: a => iFactory.CreateArtist(null, a),
                    favouritesToWatch: favouritesToWatch,
                    aCancellationToken: token,
                    aCallback: CreateSnapshotCallback(aCallback));
            }
            else if (aTag.Equals(iTagManager.Playlist.Playlist))
            {
                // Playlist searches watch no favourites and reload only on playlist changes.
                CreateSnapshot<IPlaylist>(
                    aSnapshotFn: () => iQobuzClientFactory.PlaylistClient.SearchPlaylists(aValue, token),
                    aFactoryFn: p => iFactory.CreatePlaylist(null, p),
                    favouritesToWatch: new ITag[0],
                    aCancellationToken: token,
                    aCallback: CreateSnapshotCallback(aCallback));
            }
        }

        /// <summary>
        /// Plain callback: no default order and an empty sort map.
        /// </summary>
        private Action<IWatchableSnapshot<IMediaDatum>> CreateSnapshotCallback(Action aCallback)
        {
            return CreateSortableSnapshotCallback(aCallback, null, new Dictionary<ITag, SortingDelegate<IMediaDatum>>());
        }

        /// <summary>
        /// Returns the callback that DoCreateSnapshot invokes with each new snapshot. Every
        /// invocation builds a fresh adapter and replaces the previous one, carrying the sort map
        /// and default order chosen by the browse branch.
        /// </summary>
        private Action<IWatchableSnapshot<IMediaDatum>> CreateSortableSnapshotCallback(Action aCallback, ITag defaultSortOrder, IReadOnlyDictionary<ITag, SortingDelegate<IMediaDatum>> sortOptions)
        {
            return (IWatchableSnapshot<IMediaDatum> aSnapshot) =>
            {
                // The adapter field is only written on the watchable thread. DoCreateSnapshot
                // schedules this callback there.
                iWatchableThread.Assert();
                // The adapter's change notifications reach the caller's callback only while the
                // session is not disposed. It takes the token of the source current when the
                // snapshot arrives, so a later List, Browse or Match cancels its sorting and
                // filtering.
                snapshotAdapter = new ModifiableSnapshotAdapter(
                    onSnapshotChanged: () => iWatchableThread.ScheduleWhenNotDisposed(iDisposeHandler, aCallback),
                    onSnapshotError: OnError,
                    snapshot: aSnapshot,
                    thread: iWatchableThread,
                    tagManager: iTagManager,
                    token: iCancellationTokenSource.Token,
                    defaultLoadingPolicy: sortingLoadingPolicy,
                    sortOptions: sortOptions,
                    defaultSortOrder: defaultSortOrder);
            };
        }

        /// <summary>
        /// This doesn't use a ChunkedContentSnapshot because Qobuz won't tell us how many pages we're slurping in advance. Also, it wouldn't allow us to continue playing while making all those API calls.
        /// </summary>
        private void CreateSnapshot<T>(Func<Task<ISnapshot<T>>> aSnapshotFn, Func<T, IMediaDatum> aFactoryFn, IEnumerable<ITag> favouritesToWatch, CancellationToken aCancellationToken, Action<IWatchableSnapshot<IMediaDatum>> aCallback)
        {
            // All setup runs later on the watchable thread and is skipped once the session is
            // disposed. This is what lets BrowseLeafType call in from a pool thread.
            iWatchableThread.Schedule(() => iDisposeHandler.WhenNotDisposed(() =>
            {
                // A newer request may have replaced this one before the scheduled work ran, and in
                // that case nothing is set up.
                if (aCancellationToken.IsCancellationRequested) return;

                // The previous listing's watcher is dropped first, so favourites changes only
                // reload the listing currently shown.
                if (iFavouritesWatcher != null) iFavouritesWatcher.Dispose();
                iFavouritesWatcher = null;

                // Signal is called on each watched favourites collection before subscribing to its
                // changes.
                foreach (var f in favouritesToWatch) iFavouritesManager.Signal(f);

                // Reloads only when a changed collection is one of the tags this listing watches.
                // An empty tag array never matches, so static menus never reload on favourites.
                // These reloads pass true, so their snapshot may reload once more on change.
                iFavouritesWatcher = iFavouritesManager.WhenFavouritesChange
                    .Where(updatedCollections => updatedCollections.Any(x => favouritesToWatch.Contains(x)))
                    .Subscribe(_ => DoCreateSnapshot(aSnapshotFn, aFactoryFn, aCancellationToken, aCallback, true));


                // Replaced for each listing, so only the current listing reloads when playlists
                // change.
                triggerSnapshotReloadSubscription?.Dispose();
                triggerSnapshotReloadSubscription = null;
                // Playlist-triggered reloads pass false, so the snapshot they produce does not
                // reload itself again when it reports a change.
                triggerSnapshotReloadSubscription = playlistChangedObservable
                    .Subscribe(_ => DoCreateSnapshot(aSnapshotFn, aFactoryFn, aCancellationToken, aCallback, false));

                // Make the initial create request
                DoCreateSnapshot(aSnapshotFn, aFactoryFn, aCancellationToken, aCallback, true);

            }));
        }

        /// <summary>
        /// Runs one request and delivers its result. aRetryOnChanged allows at most one follow-up:
        /// the initial call passes true, so when its snapshot reports a change the reload runs with
        /// false, and changes to that reloaded snapshot trigger nothing more.
        /// </summary>
        private void DoCreateSnapshot<T>(Func<Task<ISnapshot<T>>> aSnapshotFn, Func<T, IMediaDatum> aFactoryFn, CancellationToken aCancellationToken, Action<IWatchableSnapshot<IMediaDatum>> aCallback, bool aRetryOnChanged)
        {
            // Called directly, so a request function that throws synchronously throws out of this
            // method instead of faulting a task.
            var task = aSnapshotFn();

            // Passing the token here skips the continuation entirely if the request is cancelled
            // before it completes. Only successful completions are handled in this continuation.
            task.ContinueWith(aTask =>
            {
                iWatchableThread.Schedule(() =>
                {
                    // Checked again on the watchable thread, because a newer request may have
                    // cancelled this one while the delivery was queued.
                    if (aCancellationToken.IsCancellationRequested) return;
                    // A null result delivers nothing, so the previous adapter stays in place and
                    // the callback does not fire.
                    if (aTask.Result != null)
                    {
                        // The WatchableSnapshot turns raw items into datums with aFactoryFn and
                        // reports item errors through OnError. The last argument is its change
                        // notification.
                        aCallback(new WatchableSnapshot<T>(iWatchableThread, aTask.Result, aFactoryFn, OnError, () =>
                        {
                            if (aRetryOnChanged)
                            {
                                iWatchableThread.Schedule(() =>
                                {
                                    // The reload re-checks cancellation on the watchable thread,
                                    // so a change reported after a newer browse causes no request.
                                    if (!aCancellationToken.IsCancellationRequested) DoCreateSnapshot(aSnapshotFn, aFactoryFn, aCancellationToken, aCallback, false);
                                });
                            }
                        }));
                    }
                });
            }, aCancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);

            // Covers faults and cancellations. Only faults are reported; a cancelled task passes
            // through silently.
            task.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    AggregateException ae = t.Exception;
                    // The first inner exception is reported, and only while this request is still
                    // current.
                    if (!aCancellationToken.IsCancellationRequested) OnError(ae.InnerException);
                }
            }, TaskContinuationOptions.NotOnRanToCompletion);
        }

        /// <summary>
        /// Read under the dispose handler's lock. It is null until the first snapshot arrives.
        /// </summary>
        public IWatchableSnapshot<IMediaDatum> Snapshot
        {
            get
            {
                using (iDisposeHandler.Lock())
                {
                    return snapshotAdapter?.Snapshot;
                }
            }
        }

        /// <summary>
        /// Can be called from any thread. The error is marshalled to the watchable thread,
        /// unwrapped to its base exception and dropped if the session was disposed in the meantime.
        /// </summary>
        private void OnError(Exception aException)
        {
            iWatchableThread.Schedule(() => iDisposeHandler.WhenNotDisposed(() =>
            {
                if (iErrorAction != null)
                {
                    iErrorAction.Invoke(aException.GetBaseException());
                }
            }));
        }

        /// <summary>
        /// Must run on the watchable thread. The dispose handler goes first so that work already
        /// scheduled with WhenNotDisposed or ScheduleWhenNotDisposed stops; the token and
        /// subscriptions are torn down after it.
        /// </summary>
        public void Dispose()
        {
            iWatchableThread.Assert();

            iDisposeHandler.Dispose();
            // Cancelling also fails the token checks in any queued deliveries. Setting the field
            // to null makes Sort and Filter treat the session as cancelled.
            if (iCancellationTokenSource != null)
            {
                iCancellationTokenSource.Cancel();
                iCancellationTokenSource.Dispose();
                iCancellationTokenSource = null;
            }
            // Both subscriptions are released so that favourites and playlist changes no longer
            // trigger reloads.
            if (iFavouritesWatcher != null) iFavouritesWatcher.Dispose();
            iFavouritesWatcher = null;

            triggerSnapshotReloadSubscription?.Dispose();
            triggerSnapshotReloadSubscription = null;

            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Subscription to playlist changes for the current listing. It is replaced in
        /// CreateSnapshot and released in Dispose.
        /// </summary>
        private IDisposable triggerSnapshotReloadSubscription;
        /// <summary>
        /// Wraps the latest delivered snapshot with sorting and filtering. It is written by the
        /// snapshot callbacks and read by Sort, Filter, Capabilities, SortingOptions and Snapshot.
        /// </summary>
        private ModifiableSnapshotAdapter snapshotAdapter;

    }

}
