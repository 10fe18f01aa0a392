/*
 * Turns List, Browse and Match into snapshots of media data. Each entry point picks a client call
 * and a factory function and hands both to CreateSnapshot. Navigation state travels inside the
 * data: containers carry root, level1, level2, artist and artistInfo values that BrowseContainer
 * reads back with Search to choose the next call. Every entry point first calls
 * RefreshCancellationToken, so a late result of the previous call is dropped. CreateSnapshot
 * stores a reload action that favourites changes, playlist changes or the snapshot can trigger,
 * all run on the watchable thread through iDisposeHandler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.Tidal.MediaEndpoint
{
    /// <summary>
    /// One browsing session: List opens a root (a browse root of the service, the user's collection or a flattened
    /// section such as new albums), Browse opens a container or an artist, album, playlist or mix, Match searches. Each
    /// call replaces the snapshot; a newer call cancels the loads of the one before.
    /// </summary>
    public class TidalMediaEndpointSession : IFetchByIdSupportingMediaEndpointSession
    {
        /// <summary>
        /// Keys of the values containers carry. For example, the favourite albums container holds
        /// root "favourites" and level1 "Album"; its inner section adds level2 "Album".
        /// </summary>
        public const string kRoot = "root";
        public const string kLevel1 = "level1";
        public const string kLevel2 = "level2";
        public const string kArtist = "artist";
        public const string kArtistInfo = "artistInfo";
        /// <summary>
        /// A root value beside the enum names; BrowseContainer checks it before the enum roots.
        /// </summary>
        public const string kUserPlaylists = "userPlaylists";
        /// <summary>
        /// kTopTracks through kInfluencers are the artistInfo values BrowseArtistContainer switches
        /// on.
        /// </summary>
        public const string kTopTracks = "top-tracks";
        public const string kAlbums = "albums";
        public const string kEPsAndSingles = "EPs-and-singles";
        public const string kAppearsOn = "appears-on";
        public const string kSimilar = "similar";
        public const string kRelated = "related";
        public const string kInfluencers = "influencers";

        /// <summary>
        /// The flattened roots: the browse root and path each lists.
        /// </summary>
        private static readonly Dictionary<ETidalBrowseRoot, (string Root, string Path)> kFlattenedRoots = new Dictionary<ETidalBrowseRoot, (string, string)>
        {
            { ETidalBrowseRoot.newAlbums, ("featured", "new") }, { ETidalBrowseRoot.newPlaylists, ("featured", "new") }, { ETidalBrowseRoot.newTracks, ("featured", "new") },
            { ETidalBrowseRoot.recommendedAlbums, ("featured", "recommended") }, { ETidalBrowseRoot.recommendedPlaylists, ("featured", "recommended") }, { ETidalBrowseRoot.recommendedTracks, ("featured", "recommended") },
            { ETidalBrowseRoot.topAlbums, ("featured", "top") }, { ETidalBrowseRoot.topTracks, ("featured", "top") },
            { ETidalBrowseRoot.localAlbums, ("featured", "local") }, { ETidalBrowseRoot.localPlaylists, ("featured", "local") }, { ETidalBrowseRoot.localTracks, ("featured", "local") },
            { ETidalBrowseRoot.exclusivePlaylists, ("featured", "exclusive") },
            { ETidalBrowseRoot.risingAlbums, ("rising", "new") }, { ETidalBrowseRoot.risingPlaylists, ("rising", "new") }, { ETidalBrowseRoot.risingTracks, ("rising", "new") },
        };

        private readonly ITagManager iTagManager;
        private readonly IWatchableThread iWatchableThread;
        private readonly TidalClient iClient;
        private readonly ILocalisation iLocalisation;
        /// <summary>
        /// The endpoint's token; every per-call source is linked to it, and FetchById uses it
        /// directly.
        /// </summary>
        private readonly CancellationToken iCancellationToken;
        private readonly IFavouritesManager iFavouritesManager;
        private readonly TidalMediaDatumFactory iFactory;
        private readonly IDisposable iPlaylistsSubscription;
        /// <summary>
        /// Passed to every ScheduleWhenNotDisposed call and locked by Snapshot; Dispose disposes it
        /// first.
        /// </summary>
        private readonly DisposeHandler iDisposeHandler = new DisposeHandler();

        private Action<Exception> iErrorAction;
        /// <summary>
        /// Replaced on every List, Browse and Match call.
        /// </summary>
        private CancellationTokenSource iCancellationTokenSource;
        private IDisposable iFavouritesWatcher;
        /// <summary>
        /// The reload action of the latest load; it stays null until a CreateSnapshot has run,
        /// hence the ?.Invoke in the playlists subscription.
        /// </summary>
        private Action iReload;
        private IWatchableSnapshot<IMediaDatum> iSnapshot;

        public TidalMediaEndpointSession(ITagManager aTagManager, IWatchableThread aWatchableThread, TidalClient aClient, ILocalisation aLocalisation,
            CancellationToken aCancellationToken, IFavouritesManager aFavouritesManager, TidalMediaDatumFactory aFactory, TidalPlaylistManager aPlaylistManager)
        {
            iTagManager = aTagManager;
            iWatchableThread = aWatchableThread;
            iClient = aClient;
            iLocalisation = aLocalisation;
            iCancellationToken = aCancellationToken;
            iFavouritesManager = aFavouritesManager;
            iFactory = aFactory;
            // A change to the user's playlists reloads whatever the session shows.
            iPlaylistsSubscription = aPlaylistManager.WhenPlaylistsChange.Subscribe(_ => iWatchableThread.ScheduleWhenNotDisposed(iDisposeHandler, () => iReload?.Invoke()));
        }

        /// <summary>
        /// The session offers no sorting or filtering: Sort and Filter always return false.
        /// </summary>
        public IReadOnlyList<EMediaEndpointSessionCapabilities> Capabilities => Array.Empty<EMediaEndpointSessionCapabilities>();
        public IReadOnlyList<ITag> SortingOptions => Array.Empty<ITag>();
        public int MaxItemCountForSortingAndFiltering => 0;
        public bool Sort(ITag tag) => false;
        public bool Filter(string query) => false;

        public Action<Exception> Error { set { iErrorAction = value; } }

        public IWatchableSnapshot<IMediaDatum> Snapshot
        {
            // Read under iDisposeHandler's lock.
            get { using (iDisposeHandler.Lock()) { return iSnapshot; } }
        }

        public void List(ITag aTag, Action aCallback)
        {
            iWatchableThread.Assert();
            var token = RefreshCancellationToken();
            // UserContent is not in GetListRoot's map, so it must be handled before that lookup.
            if (aTag == iTagManager.Browse.UserContent)
            {
                ListMyTidal(token, aCallback);
                return;
            }
            var root = GetListRoot(aTag);
            // The enum name serves as both value and title; for example genres gives root "genres"
            // titled "genres". This datum becomes the parent of the listed items.
            var rootDatum = CreateRootDatum(root.ToString(), root.ToString());
            switch (root)
            {
                case ETidalBrowseRoot.genres:
                case ETidalBrowseRoot.moods:
                case ETidalBrowseRoot.featured:
                case ETidalBrowseRoot.rising:
                    // Every root container gets Container.Title plus the listed tag.
                    var tags = new[] { iTagManager.Container.Title, aTag };
                    // Each item is a level1 container whose value is the browse root's path, which
                    // BrowseContainer later passes to ListBrowseRootSections.
                    CreateSnapshot<IBrowseRoot>(() => iClient.GetBrowseRoots(root.ToString(), token),
                        r => iFactory.CreateContainer(rootDatum, kLevel1, r.Path, r.Name, r.ArtworkUri(EArtworkResolution.Medium), tags), new ITag[0], token, aCallback);
                    break;
                case ETidalBrowseRoot.mixes:
                    CreateSnapshot<IMix>(() => iClient.GetUserMixes(token), m => iFactory.CreateMix(rootDatum, m), new ITag[0], token, aCallback);
                    break;
                case ETidalBrowseRoot.favourites:
                    // Built locally from the four favourite containers; no request is made.
                    CreateSnapshot<IMediaDatum>(() => Fixed(FavouriteContainers(rootDatum)), d => d, new ITag[0], token, aCallback);
                    break;
                default:
                    // Every flattened root that GetListRoot can return has an entry here, so the
                    // lookup finds one.
                    var (browseRoot, path) = kFlattenedRoots[root];
                    var name = root.ToString();
                    // The enum name's suffix picks the list. recommendedTracks ends in "Tracks",
                    // so it calls BrowseTracks("featured", "recommended"); exclusivePlaylists
                    // falls to playlists.
                    if (name.EndsWith("Albums")) ListAlbums(rootDatum, () => iClient.BrowseAlbums(browseRoot, path, token), token, aCallback);
                    else if (name.EndsWith("Tracks")) ListTracks(rootDatum, () => iClient.BrowseTracks(browseRoot, path, token), token, aCallback);
                    else ListPlaylists(rootDatum, () => iClient.BrowsePlaylists(browseRoot, path, token), token, aCallback);
                    break;
            }
        }

        /// <summary>
        /// Tags are compared by reference, so aTag must be the instance the tag manager holds.
        /// </summary>
        private ETidalBrowseRoot GetListRoot(ITag aTag)
        {
            var browse = iTagManager.Browse;
            var roots = new Dictionary<ITag, ETidalBrowseRoot>
            {
                { browse.Genres, ETidalBrowseRoot.genres }, { iTagManager.Playlist.PlaylistCategory, ETidalBrowseRoot.moods },
                { browse.Featured, ETidalBrowseRoot.featured }, { browse.Rising, ETidalBrowseRoot.rising },
                { browse.Mixes, ETidalBrowseRoot.mixes }, { browse.Favourites, ETidalBrowseRoot.favourites },
                { browse.NewAlbums, ETidalBrowseRoot.newAlbums }, { browse.NewPlaylists, ETidalBrowseRoot.newPlaylists }, { browse.NewTracks, ETidalBrowseRoot.newTracks },
                { browse.RecommendedAlbums, ETidalBrowseRoot.recommendedAlbums }, { browse.RecommendedPlaylists, ETidalBrowseRoot.recommendedPlaylists },
                { browse.RecommendedTracks, ETidalBrowseRoot.recommendedTracks }, { browse.TopAlbums, ETidalBrowseRoot.topAlbums }, { browse.TopTracks, ETidalBrowseRoot.topTracks },
                { browse.LocalAlbums, ETidalBrowseRoot.localAlbums }, { browse.LocalPlaylists, ETidalBrowseRoot.localPlaylists }, { browse.LocalTracks, ETidalBrowseRoot.localTracks },
                { browse.ExclusivePlaylists, ETidalBrowseRoot.exclusivePlaylists }, { browse.RisingAlbums, ETidalBrowseRoot.risingAlbums },
                { browse.RisingPlaylists, ETidalBrowseRoot.risingPlaylists }, { browse.RisingTracks, ETidalBrowseRoot.risingTracks },
            };
            // A tag missing from the map throws KeyNotFoundException.
            return roots[aTag];
        }

        private IMediaDatum CreateRootDatum(string aRoot, string aTitle, Dictionary<string, string> aParams = null, params ITag[] aTags)
        {
            // Root data have no parent and no artwork.
            return iFactory.CreateContainer(null, kRoot, aRoot, aTitle, null, aTags, false, aParams);
        }

        /// <summary>
        /// The user's collection: the four kinds of favourite, the user's playlists and mixes.
        /// </summary>
        private void ListMyTidal(CancellationToken aToken, Action aCallback)
        {
            CreateSnapshot<IMediaDatum>(() =>
            {
                // The favourites root, titled MyTidalTab, is the parent of the four favourite
                // containers. The user playlists and mixes roots follow, giving six items.
                var items = FavouriteContainers(CreateRootDatum(ETidalBrowseRoot.favourites.ToString(), iLocalisation.MyTidalTab));
                // Its root value kUserPlaylists leads BrowseContainer to GetUserPlaylists.
                items.Add(CreateRootDatum(kUserPlaylists, iLocalisation.UserPlaylists, null, iTagManager.Container.Title, iTagManager.Playlist.Playlist));
                items.Add(CreateRootDatum(ETidalBrowseRoot.mixes.ToString(), iLocalisation.MyMixes, null, iTagManager.Container.Title, iTagManager.Audio.Mix));
                return Fixed(items);
            }, d => d, new ITag[0], aToken, aCallback);
        }

        private List<IMediaDatum> FavouriteContainers(IMediaDatum aRootDatum)
        {
            var title = iTagManager.Container.Title;
            var favourites = iTagManager.Browse.Favourites;
            return new List<IMediaDatum>
            {
                iFactory.CreateContainer(aRootDatum, kLevel1, EDatumType.Album.ToString(), iLocalisation.FavouriteAlbums, null, new[] { title, iTagManager.Audio.Album, favourites }),
                iFactory.CreateContainer(aRootDatum, kLevel1, EDatumType.Artist.ToString(), iLocalisation.FavouriteArtists, null, new[] { title, iTagManager.Audio.Artist, favourites }),
                iFactory.CreateContainer(aRootDatum, kLevel1, EDatumType.Playlist.ToString(), iLocalisation.FavouritePlaylists, null, new[] { title, iTagManager.Playlist.Playlist, favourites }),
                iFactory.CreateContainer(aRootDatum, kLevel1, EDatumType.Track.ToString(), iLocalisation.FavouriteTracks, null, new[] { title, iTagManager.Audio.Track, favourites }),
            };
        }

        public void Browse(IMediaDatum aDatum, Action aCallback, bool fromTrackCollector = false)
        {
            iWatchableThread.Assert();
            var token = RefreshCancellationToken();
            var support = iFactory.Support;
            switch (support.GetDatumType(aDatum))
            {
                case EDatumType.Container:
                    BrowseContainer(aDatum, token, aCallback);
                    break;
                case EDatumType.Artist:
                    if (fromTrackCollector)
                    {
                        // The track collector wants the artist's albums themselves, not the artist's menu.
                        BrowseArtistContainer(ArtistContainer(aDatum, kAlbums, iLocalisation.Albums), token, aCallback);
                    }
                    else
                    {
                        ListArtistContainers(aDatum, token, aCallback);
                    }
                    break;
                case EDatumType.Album:
                    // An album's key id must parse as a uint.
                    ListTracks(aDatum, () => iClient.GetAlbumTracks(uint.Parse(support.GetKeyId(aDatum)), token), token, aCallback);
                    break;
                case EDatumType.Playlist:
                    // Playlists use CreateTrack with false, unlike ListTracks; playlist ids are
                    // strings.
                    CreateSnapshot<ITrack>(() => iClient.GetPlaylistTracks(support.GetKeyId(aDatum), token), t => iFactory.CreateTrack(aDatum, t, false), new[] { iTagManager.Audio.Track }, token, aCallback);
                    break;
                case EDatumType.Mix:
                    ListTracks(aDatum, () => iClient.GetMixTracks(support.GetKeyId(aDatum), token), token, aCallback);
                    break;
                default:
                    // Any other type asserts and starts no load, so aCallback is never called,
                    // though the previous call's token has already been cancelled.
                    Do.Assert(false);
                    break;
            }
        }

        private void BrowseContainer(IMediaDatum aDatum, CancellationToken aToken, Action aCallback)
        {
            var support = iFactory.Support;
            // Artist sub-pages are recognised by their artist value and handled before any root
            // check.
            if (support.Search(aDatum, kArtist) != null)
            {
                BrowseArtistContainer(aDatum, aToken, aCallback);
                return;
            }
            var root = support.Search(aDatum, kRoot);
            var level1 = support.Search(aDatum, kLevel1);
            var level2 = support.Search(aDatum, kLevel2);
            // The order of checks matters. User playlists and mixes first, then the favourites
            // page and its section, then browse roots without and with a level2.
            if (root == kUserPlaylists)
            {
                ListPlaylists(aDatum, () => iClient.GetUserPlaylists(aToken), aToken, aCallback);
            }
            else if (root == ETidalBrowseRoot.mixes.ToString())
            {
                CreateSnapshot<IMix>(() => iClient.GetUserMixes(aToken), m => iFactory.CreateMix(aDatum, m), new ITag[0], aToken, aCallback);
            }
            else if (root == ETidalBrowseRoot.favourites.ToString() && level2 == null)
            {
                // A favourites page is sectioned (the app's navigation shows a favourites datum by sections): its one
                // section holds the favourites of its kind.
                CreateSnapshot<IMediaDatum>(() => Fixed(new List<IMediaDatum> { iFactory.CreateContainer(aDatum, kLevel2, level1, aDatum[iTagManager.Container.Title].Value, null, aDatum.Type.ToArray()) }),
                    d => d, new ITag[0], aToken, aCallback);
            }
            else if (root == ETidalBrowseRoot.favourites.ToString())
            {
                // The inner favourites section, whose level2 is set, lists the kind its level1
                // names: "Album" gives GetUserFavouriteAlbums.
                BrowseFavourites(aDatum, (EDatumType)Enum.Parse(typeof(EDatumType), level1), aToken, aCallback);
            }
            else if (level2 == null)
            {
                // A browse root path without level2 lists its sections; with level2, the kind
                // named there picks the list.
                ListBrowseRootSections(aDatum, root, level1, aToken, aCallback);
            }
            else
            {
                switch ((EDatumType)Enum.Parse(typeof(EDatumType), level2))
                {
                    case EDatumType.Album: ListAlbums(aDatum, () => iClient.BrowseAlbums(root, level1, aToken), aToken, aCallback); break;
                    case EDatumType.Artist: ListArtists(aDatum, () => iClient.BrowseArtists(root, level1, aToken), aToken, aCallback); break;
                    case EDatumType.Playlist: ListPlaylists(aDatum, () => iClient.BrowsePlaylists(root, level1, aToken), aToken, aCallback); break;
                    // The default covers Track and any other kind name; Enum.Parse throws
                    // ArgumentException for a name not in EDatumType.
                    default: ListTracks(aDatum, () => iClient.BrowseTracks(root, level1, aToken), aToken, aCallback); break;
                }
            }
        }

        /// <summary>
        /// A browse root holds the kinds of content its flags name, one container each.
        /// </summary>
        private void ListBrowseRootSections(IMediaDatum aDatum, string aRoot, string aPath, CancellationToken aToken, Action aCallback)
        {
            var title = iTagManager.Container.Title;
            // A cancelled GetBrowseRoots skips the continuation through NotOnCanceled. A faulted
            // one makes t.Result throw, faulting this task for DoCreateSnapshot to report.
            CreateSnapshot<IMediaDatum>(() => iClient.GetBrowseRoots(aRoot, aToken).ContinueWith(t =>
            {
                var items = new List<IMediaDatum>();
                // The roots are read through ReadChunked and waited on inside this continuation.
                // When no path equals aPath, root is null and the list is empty.
                var root = t.Result.ReadChunked(100, aToken).Result.FirstOrDefault(r => r.Path == aPath);
                // Sections appear in this order: albums, playlists, tracks, artists, each only
                // when its flag is true.
                if (root?.HasAlbums == true) items.Add(iFactory.CreateContainer(aDatum, kLevel2, EDatumType.Album.ToString(), iLocalisation.AlbumTab, null, new[] { title, iTagManager.Audio.Album }));
                if (root?.HasPlaylists == true) items.Add(iFactory.CreateContainer(aDatum, kLevel2, EDatumType.Playlist.ToString(), iLocalisation.PlaylistsTab, null, new[] { title, iTagManager.Playlist.Playlist }));
                if (root?.HasTracks == true) items.Add(iFactory.CreateContainer(aDatum, kLevel2, EDatumType.Track.ToString(), iLocalisation.TrackTab, null, new[] { title, iTagManager.Audio.Track }));
                if (root?.HasArtists == true) items.Add(iFactory.CreateContainer(aDatum, kLevel2, EDatumType.Artist.ToString(), iLocalisation.ArtistTab, null, new[] { title, iTagManager.Audio.Artist }));
                return (ISnapshot<IMediaDatum>)new ListSnapshot<IMediaDatum, IMediaDatum>(items, d => d);
            }, aToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default), d => d, new ITag[0], aToken, aCallback);
        }

        private void BrowseFavourites(IMediaDatum aDatum, EDatumType aType, CancellationToken aToken, Action aCallback)
        {
            switch (aType)
            {
                case EDatumType.Album: ListAlbums(aDatum, () => iClient.GetUserFavouriteAlbums(aToken), aToken, aCallback); break;
                case EDatumType.Artist: ListArtists(aDatum, () => iClient.GetUserFavouriteArtists(aToken), aToken, aCallback); break;
                case EDatumType.Playlist: ListPlaylists(aDatum, () => iClient.GetUserFavouritePlaylists(aToken), aToken, aCallback); break;
                default: ListTracks(aDatum, () => iClient.GetUserFavouriteTracks(aToken), aToken, aCallback); break;
            }
        }

        private IMediaDatum ArtistContainer(IMediaDatum aArtist, string aInfo, string aTitle, params ITag[] aTags)
        {
            // The artist id goes under kArtist and the page kind under kArtistInfo. The artist's
            // artwork is reused if it has any, and Container.Title precedes the given tags.
            return iFactory.CreateFloatingContainer(aArtist, kArtist, iFactory.Support.GetKeyId(aArtist), aTitle, aArtist[iTagManager.Container.Artwork]?.Value,
                new Dictionary<string, string> { { kArtistInfo, aInfo } }, new[] { iTagManager.Container.Title }.Concat(aTags).ToArray());
        }

        private void ListArtistContainers(IMediaDatum aArtist, CancellationToken aToken, Action aCallback)
        {
            var audio = iTagManager.Audio;
            CreateSnapshot<IMediaDatum>(() => Fixed(new List<IMediaDatum>
            {
                ArtistContainer(aArtist, kTopTracks, iLocalisation.TopTracks, audio.Track),
                ArtistContainer(aArtist, kAlbums, iLocalisation.Albums, audio.Album),
                ArtistContainer(aArtist, kEPsAndSingles, iLocalisation.EPsAndSingles, audio.Album),
                ArtistContainer(aArtist, kAppearsOn, iLocalisation.AppearsOn, audio.Album),
                ArtistContainer(aArtist, kSimilar, iLocalisation.Similar, audio.Artist),
                ArtistContainer(aArtist, kRelated, iLocalisation.Related, audio.Artist),
                ArtistContainer(aArtist, kInfluencers, iLocalisation.Influencers, audio.Artist),
            }), d => d, new ITag[0], aToken, aCallback);
        }

        private void BrowseArtistContainer(IMediaDatum aDatum, CancellationToken aToken, Action aCallback)
        {
            var artistId = iFactory.Support.Search(aDatum, kArtist);
            // An artist id that is not numeric throws here, before any load starts.
            var id = uint.Parse(artistId);
            // Albums listed under an artist are typed as compilations when the artist is not the album's own.
            void albums(Func<Task<ISnapshot<IAlbum>>> fn) => CreateSnapshot(fn, a => iFactory.CreateAlbum(aDatum, a, artistId), new[] { iTagManager.Audio.Album }, aToken, aCallback);
            // An artistInfo value not among these cases starts no load.
            switch (iFactory.Support.Search(aDatum, kArtistInfo, true))
            {
                case kTopTracks: ListTracks(aDatum, () => iClient.GetArtistsTopTracks(id, aToken), aToken, aCallback); break;
                case kAlbums: albums(() => iClient.GetArtistAlbums(id, EAlbumTypeFilter.ALBUMS, aToken)); break;
                case kEPsAndSingles: albums(() => iClient.GetArtistAlbums(id, EAlbumTypeFilter.EPSANDSINGLES, aToken)); break;
                case kAppearsOn: albums(() => iClient.GetArtistAlbums(id, EAlbumTypeFilter.COMPILATIONS, aToken)); break;
                case kSimilar: ListArtists(aDatum, () => iClient.GetSimiliarArtists(id, aToken), aToken, aCallback); break;
                case kRelated: ListArtists(aDatum, () => iClient.GetRelatedArtists(id, aToken), aToken, aCallback); break;
                case kInfluencers: ListArtists(aDatum, () => iClient.GetArtistInfluencers(id, aToken), aToken, aCallback); break;
            }
        }

        public void Match(ITag aTag, string aValue, Action aCallback)
        {
            iWatchableThread.Assert();
            var token = RefreshCancellationToken();
            // Tags are compared with Equals. A tag matching none of the branches starts no load,
            // yet the previous call's token is already cancelled.
            if (aTag.Equals(iTagManager.Audio.Top))
            {
                CreateSnapshot<ITopHit>(() => iClient.SearchAll(aValue, token), iFactory.CreateItemFromTopHit, new ITag[0], token, aCallback);
            }
            else if (aTag.Equals(iTagManager.Audio.Track))
            {
                // Search results have no parent datum.
                ListTracks(null, () => iClient.SearchTracks(aValue, token), token, aCallback);
            }
            else if (aTag.Equals(iTagManager.Audio.Album))
            {
                ListAlbums(null, () => iClient.SearchAlbums(aValue, token), token, aCallback);
            }
            else if (aTag.Equals(iTagManager.Audio.Artist))
            {
                ListArtists(null, () => iClient.SearchArtists(aValue, token), token, aCallback);
            }
            else if (aTag.Equals(iTagManager.Playlist.Playlist))
            {
                ListPlaylists(null, () => iClient.SearchPlaylists(aValue, token), token, aCallback);
            }
        }

        /// <summary>
        /// Uses the endpoint's token rather than a per-call one, so a later List or Browse does not
        /// cancel it. Any type other than artist is fetched as an album, and the id must be
        /// numeric. A failed fetch makes t.Result throw, faulting the returned task.
        /// </summary>
        public Task<IMediaDatum> FetchById(EFetchByIdType type, string id)
        {
            switch (type)
            {
                case EFetchByIdType.EFetchByIdArtist:
                    return iClient.GetArtist(uint.Parse(id), iCancellationToken).ContinueWith(t => iFactory.CreateArtist(null, t.Result), iCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
                default:
                    return iClient.GetAlbum(uint.Parse(id), iCancellationToken).ContinueWith(t => iFactory.CreateAlbum(null, t.Result), iCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
            }
        }

        private void ListAlbums(IMediaDatum aParent, Func<Task<ISnapshot<IAlbum>>> aFn, CancellationToken aToken, Action aCallback)
        {
            CreateSnapshot(aFn, a => iFactory.CreateAlbum(aParent, a), new[] { iTagManager.Audio.Album }, aToken, aCallback);
        }

        private void ListArtists(IMediaDatum aParent, Func<Task<ISnapshot<IArtist>>> aFn, CancellationToken aToken, Action aCallback)
        {
            CreateSnapshot(aFn, a => iFactory.CreateArtist(aParent, a), new[] { iTagManager.Audio.Artist }, aToken, aCallback);
        }

        private void ListPlaylists(IMediaDatum aParent, Func<Task<ISnapshot<IPlaylist>>> aFn, CancellationToken aToken, Action aCallback)
        {
            CreateSnapshot(aFn, p => iFactory.CreatePlaylist(aParent, p), new[] { iTagManager.Playlist.Playlist }, aToken, aCallback);
        }

        private void ListTracks(IMediaDatum aParent, Func<Task<ISnapshot<ITrack>>> aFn, CancellationToken aToken, Action aCallback)
        {
            CreateSnapshot(aFn, t => iFactory.CreateTrack(aParent, t), new[] { iTagManager.Audio.Track }, aToken, aCallback);
        }

        /// <summary>
        /// Wraps a list built in memory as a completed task, so local menus go through the same
        /// snapshot path as requests.
        /// </summary>
        private static Task<ISnapshot<IMediaDatum>> Fixed(IList<IMediaDatum> aItems)
        {
            return Task.FromResult<ISnapshot<IMediaDatum>>(new ListSnapshot<IMediaDatum, IMediaDatum>(aItems, d => d));
        }

        /// <summary>
        /// Loads on the watchable thread unless a newer call has superseded this one; the view reloads when one of the
        /// favourites it shows, or the user's playlists, change.
        /// </summary>
        private void CreateSnapshot<T>(Func<Task<ISnapshot<T>>> aSnapshotFn, Func<T, IMediaDatum> aFactoryFn, ITag[] aFavouritesToWatch, CancellationToken aToken, Action aCallback)
        {
            iWatchableThread.ScheduleWhenNotDisposed(iDisposeHandler, () =>
            {
                // A newer call may have cancelled this token between scheduling and running.
                if (aToken.IsCancellationRequested) return;
                // Only the newest view watches favourites.
                iFavouritesWatcher?.Dispose();
                foreach (var tag in aFavouritesToWatch) iFavouritesManager.Signal(tag);
                // Reloads only while this call's token is live, so reloading a superseded view
                // does nothing.
                iReload = () => { if (!aToken.IsCancellationRequested) DoCreateSnapshot(aSnapshotFn, aFactoryFn, aToken, aCallback); };
                // Reloads only when a changed kind is one this view watches. A view watching
                // Audio.Album ignores a track change, and an empty tag array never reloads on
                // favourites.
                iFavouritesWatcher = iFavouritesManager.WhenFavouritesChange
                    .Subscribe(changed => { if (changed.Any(aFavouritesToWatch.Contains)) iWatchableThread.ScheduleWhenNotDisposed(iDisposeHandler, iReload); });
                DoCreateSnapshot(aSnapshotFn, aFactoryFn, aToken, aCallback);
            });
        }

        private void DoCreateSnapshot<T>(Func<Task<ISnapshot<T>>> aSnapshotFn, Func<T, IMediaDatum> aFactoryFn, CancellationToken aToken, Action aCallback)
        {
            Task<ISnapshot<T>> task;
            // A synchronous throw, such as uint.Parse failing inside the lambda, becomes a faulted
            // task and reaches OnError like a failed request.
            try { task = aSnapshotFn(); }
            catch (Exception e) { task = Task.FromException<ISnapshot<T>>(e); }
            // Returns to the watchable thread before touching iSnapshot. NotOnCanceled drops
            // cancelled loads silently.
            task.ContinueWith(t => iWatchableThread.ScheduleWhenNotDisposed(iDisposeHandler, () =>
            {
                // The result of a call that has since been superseded is discarded.
                if (aToken.IsCancellationRequested) return;
                if (t.IsFaulted)
                {
                    OnError(t.Exception.GetBaseException());
                    return;
                }
                // Replaces the previous snapshot. The last argument lets the snapshot request a
                // reload through the current iReload.
                iSnapshot = new WatchableSnapshot<T>(iWatchableThread, t.Result, aFactoryFn, OnError, () => iWatchableThread.ScheduleWhenNotDisposed(iDisposeHandler, iReload));
                aCallback();
            }), TaskContinuationOptions.NotOnCanceled);
        }

        private void OnError(Exception aException)
        {
            // Delivered unwrapped on the watchable thread; with no Error action set, nothing
            // happens.
            iWatchableThread.ScheduleWhenNotDisposed(iDisposeHandler, () => iErrorAction?.Invoke(aException.GetBaseException()));
        }

        private CancellationToken RefreshCancellationToken()
        {
            // Cancels the previous call's loads. Linking means the endpoint's token also cancels
            // the new source.
            iCancellationTokenSource?.Cancel();
            iCancellationTokenSource?.Dispose();
            iCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(iCancellationToken);
            return iCancellationTokenSource.Token;
        }

        public void Dispose()
        {
            iWatchableThread.Assert();
            // Disposes the handler, cancels and drops the last call's source, then ends both
            // subscriptions.
            iDisposeHandler.Dispose();
            iCancellationTokenSource?.Cancel();
            iCancellationTokenSource?.Dispose();
            iCancellationTokenSource = null;
            iFavouritesWatcher?.Dispose();
            iPlaylistsSubscription.Dispose();
        }
    }
}
