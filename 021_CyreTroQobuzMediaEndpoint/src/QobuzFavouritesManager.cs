/*
 * Mirrors the user's favourite albums, artists, tracks and subscribed playlists as sets of ids,
 * and turns add or remove requests into calls on the favourite client. Four collections are
 * registered with the base class, keyed by tag. Each one knows how to add and remove one kind of
 * item and can ask for a refresh. A refresh reads the id summary and the favourite playlists, then
 * hands each collection its new ids and reports the tags whose sets changed. Datums are matched to
 * a collection either through the browse tree or, for tracks played on a room, through their tags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.Qobuz.MediaEndpoint
{
    /// <summary>
    /// Keeps the user's favourite albums, artists, tracks and (subscribed) playlists in step with the service.
    /// </summary>
    internal class QobuzFavouritesManager : FavouritesManagerBase
    {
        private static readonly TimeSpan kDefaultTimeout = TimeSpan.FromMinutes(3);

        private readonly meldaTo.ILog log;
        private readonly IQobuzFavouriteClient client;
        private readonly IBrowseTreeSupport browseTreeSupport;
        /// <summary>
        /// Its token is captured by every collection, every edit delegate and each refresh. Dispose
        /// cancels it so that pending calls stop.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        public QobuzFavouritesManager(meldaTo.ILog log, IQobuzFavouriteClient client, IBrowseTreeSupport browseTreeSupport)
            : base(kDefaultTimeout)
        {
            this.log = log;
            this.client = client;
            this.browseTreeSupport = browseTreeSupport;
            var token = cancellationTokenSource.Token;
            // Given to each collection so it can ask for a refresh; the flag passes through as
            // forced.
            Action<bool> refresh = forced => RefreshFavourites(forced);
            // The tags here are the keys that CanFavourite, IsFavourited and Update look up.
            // Albums, artists and tracks are edited by type name. Playlists are favourited by
            // subscribing and unfavourited by unsubscribing.
            RegisterFavourites(new QobuzFavouritesCollection[]
            {
                new Favourites(tagManager.Audio.Album, client, token, refresh, id => client.AddFavourite("album", id, token), id => client.RemoveFavourite("album", id, token)),
                new Favourites(tagManager.Audio.Artist, client, token, refresh, id => client.AddFavourite("artist", id, token), id => client.RemoveFavourite("artist", id, token)),
                new Favourites(tagManager.Audio.Track, client, token, refresh, id => client.AddFavourite("track", id, token), id => client.RemoveFavourite("track", id, token)),
                new Favourites(tagManager.Audio.Playlist, client, token, refresh, id => client.SubscribePlaylist(id, true, token), id => client.SubscribePlaylist(id, false, token)),
            });
            // A forced first refresh runs at construction; when the user is signed out it reads
            // nothing.
            RefreshFavourites(true);
        }

        public override bool CanFavourite(IMediaDatum datum)
        {
            // A datum qualifies when the browse tree knows it or it is a played track, and its
            // type also has a collection. For example, a browse datum that is not an album,
            // artist, playlist or track maps to null and gives false.
            var type = browseTreeSupport.Supports(datum) || IsPlayedTrack(datum) ? GetTypeFromDatum(datum) : null;
            return type != null && collections.ContainsKey(type);
        }

        public override bool IsFavourited(IMediaDatum datum)
        {
            // CanFavourite runs first, so the dictionary indexer never sees a missing or null key.
            return CanFavourite(datum) && collections[GetTypeFromDatum(datum)].FavouriteIds.Contains(GetIdFromDatum(datum));
        }

        protected override string GetIdFromDatum(IMediaDatum datum)
        {
            // A played track carries its id in Browse.Id, while a browse datum gives its key id
            // through the browse tree.
            return IsPlayedTrack(datum) ? datum[tagManager.Browse.Id].Value : browseTreeSupport.GetKeyId(datum);
        }

        /// <summary>
        /// A track played on a room comes back from the device as its metadata, without the datum's id: the track id
        /// that the datum factory wrote with it (Browse.Id) and its play uri name it.
        /// </summary>
        private bool IsPlayedTrack(IMediaDatum datum)
        {
            // Supports is tested first, so a browse-tree datum never counts as played even if it
            // carries a track uri. The uri must also start with the track scheme prefix.
            return !browseTreeSupport.Supports(datum) && datum[tagManager.Browse.Id] != null && (datum[tagManager.Audio.Uri]?.Value.StartsWith("qobuz://track?") ?? false);
        }

        protected override ITag GetTypeFromDatum(IMediaDatum datum)
        {
            if (IsPlayedTrack(datum))
            {
                return tagManager.Audio.Track;
            }
            switch (browseTreeSupport.GetDatumType(datum))
            {
                case EDatumType.Album: return tagManager.Audio.Album;
                case EDatumType.Artist: return tagManager.Audio.Artist;
                case EDatumType.Playlist: return tagManager.Audio.Playlist;
                case EDatumType.Track: return tagManager.Audio.Track;
                default: return null;
            }
        }

        /// <summary>
        /// Signed out, nothing is read; a failed read keeps the favourites known so far.
        /// </summary>
        protected override async Task DoRefreshFavourites(List<ITag> updatedCollections)
        {
            if (!client.IsAuthenticated)
            {
                return;
            }
            var token = cancellationTokenSource.Token;
            try
            {
                var ids = await client.GetUserFavouriteIds(token);
                // Favourite playlists are not part of the id summary, so they are read in a second
                // request, in chunks of 100 until the whole list is in. Both reads finish before
                // any collection is touched, so a failure in either leaves all four collections
                // unchanged.
                var playlists = await (await client.GetUserFavouritePlaylists(token)).ReadChunked(100, token);
                Update(updatedCollections, tagManager.Audio.Album, ids.Albums);
                Update(updatedCollections, tagManager.Audio.Artist, ids.Artists);
                Update(updatedCollections, tagManager.Audio.Track, ids.Tracks);
                Update(updatedCollections, tagManager.Audio.Playlist, playlists.Select(p => p.Id));
            }
            catch (Exception e) when (!token.IsCancellationRequested)
            {
                // The filter lets the exception through once the token is cancelled, as it is
                // after Dispose. Only failures of a live manager are logged and swallowed.
                log.Write($"Qobuz: failed to refresh user favourites {e}\n");
            }
        }

        private void Update(List<ITag> updatedCollections, ITag type, IEnumerable<string> ids)
        {
            // A null list counts as empty and clears the collection. The tag is reported only when
            // UpdateFavourites returns true.
            if (collections[type].UpdateFavourites((ids ?? Enumerable.Empty<string>()).ToList()))
            {
                updatedCollections.Add(type);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cancelled before it is disposed, so pending reads and edits see the
                // cancellation.
                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Binds one collection to the add and remove delegates given at registration.
        /// </summary>
        private class Favourites : QobuzFavouritesCollection
        {
            private readonly Func<string, Task<bool>> add;
            private readonly Func<string, Task<bool>> remove;

            public Favourites(ITag type, IQobuzFavouriteClient client, CancellationToken cancellationToken, Action<bool> refreshCallback, Func<string, Task<bool>> add, Func<string, Task<bool>> remove)
                : base(type, client, cancellationToken, refreshCallback)
            {
                this.add = add;
                this.remove = remove;
            }

            public override Task<bool> AddFavourite(string id) => add(id);

            public override Task<bool> RemoveFavourite(string id) => remove(id);
        }
    }
}
