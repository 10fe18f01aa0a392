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
    /// Keeps the user's favourite albums, artists, playlists and tracks in step with the service: all four are read in one
    /// request of their ids, and each kind is added and removed through its own collection.
    /// </summary>
    internal class TidalFavouritesManager : FavouritesManagerBase
    {
        private static readonly TimeSpan kDefaultTimeout = TimeSpan.FromMinutes(3);

        private readonly meldaTo.ILog log;
        private readonly TidalClient client;
        private readonly IBrowseTreeSupport browseTreeSupport;
        /// <summary>
        /// Its token is shared by every collection and every refresh; cancelling it in Dispose
        /// stops their pending client calls.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        public TidalFavouritesManager(meldaTo.ILog log, TidalClient client, IBrowseTreeSupport browseTreeSupport)
            : base(kDefaultTimeout)
        {
            this.log = log;
            this.client = client;
            this.browseTreeSupport = browseTreeSupport;
            var token = cancellationTokenSource.Token;
            // Handed to each collection so that a collection can ask for a refresh, passing
            // through whether it is forced.
            Action<bool> refresh = forced => RefreshFavourites(forced);
            // Album, artist and track ids go through uint.Parse, so a non-numeric id makes the add
            // or remove throw FormatException. Playlist ids are passed on as strings.
            RegisterFavourites(new TidalFavouritesCollection[]
            {
                new Favourites(tagManager.Audio.Album, client, token, refresh, id => client.AddUserFavouriteAlbum(uint.Parse(id), token), id => client.DeleteUserFavouriteAlbum(uint.Parse(id), token)),
                new Favourites(tagManager.Audio.Artist, client, token, refresh, id => client.AddUserFavouriteArtist(uint.Parse(id), token), id => client.DeleteUserFavouriteArtist(uint.Parse(id), token)),
                new Favourites(tagManager.Playlist.Playlist, client, token, refresh, id => client.AddUserFavouritePlaylist(id, token), id => client.DeleteUserFavouritePlaylist(id, token)),
                new Favourites(tagManager.Audio.Track, client, token, refresh, id => client.AddUserFavouriteTrack(uint.Parse(id), token), id => client.DeleteUserFavouriteTrack(uint.Parse(id), token)),
            });
            // The first read, forced, so the collections are filled as soon as the manager exists.
            RefreshFavourites(true);
        }

        public override bool CanFavourite(IMediaDatum datum)
        {
            // A datum qualifies only if the browse tree made it or it is a played track.
            if (!browseTreeSupport.Supports(datum) && !IsPlayedTrack(datum))
            {
                return false;
            }
            var type = GetTypeFromDatum(datum);
            // A datum type with no tag (null), or a tag with no registered collection, cannot be
            // favourited.
            return type != null && collections.ContainsKey(type);
        }

        public override bool IsFavourited(IMediaDatum datum)
        {
            // CanFavourite runs first, so the indexer never sees a null or unregistered type. Ids
            // match as strings: album 1234 is held as "1234", the form Update stores.
            return CanFavourite(datum) && collections[GetTypeFromDatum(datum)].FavouriteIds.Contains(GetIdFromDatum(datum));
        }

        protected override string GetIdFromDatum(IMediaDatum datum)
        {
            // A played track is named by its Browse.Id value; every other datum by the key id the
            // browse tree gives it.
            return IsPlayedTrack(datum) ? datum[tagManager.Browse.Id].Value : browseTreeSupport.GetKeyId(datum);
        }

        /// <summary>
        /// A track played on a room comes back from the device as its metadata, without the datum's id: the track id
        /// that the datum factory wrote with it (Browse.Id) and its play uri name it.
        /// </summary>
        private bool IsPlayedTrack(IMediaDatum datum)
        {
            // Supports is checked first, so browse data never take this path. A datum with no uri
            // tag yields false through ?? false, as does one with no Browse.Id tag.
            return !browseTreeSupport.Supports(datum) && datum[tagManager.Browse.Id] != null && (datum[tagManager.Audio.Uri]?.Value.StartsWith("tidal://track?") ?? false);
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
                case EDatumType.Playlist: return tagManager.Playlist.Playlist;
                case EDatumType.Track: return tagManager.Audio.Track;
                // Containers, mixes and any other type give null, which CanFavourite treats as not
                // favouritable.
                default: return null;
            }
        }

        /// <summary>
        /// Signed out, nothing is read; a failed read keeps the favourites known so far.
        /// </summary>
        protected override Task DoRefreshFavourites(List<ITag> updatedCollections)
        {
            if (!client.IsAuthenticated)
            {
                return Task.CompletedTask;
            }
            // Uses the manager's own token, so only Dispose cancels a refresh.
            return client.GetUserFavourites(cancellationTokenSource.Token).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    // A failure is only logged. The collections are left as they were and
                    // updatedCollections stays unchanged.
                    log.Write($"Tidal: failed to refresh user favourites {t.Exception.GetBaseException()}\n");
                    return;
                }
                if (t.IsCanceled)
                {
                    return;
                }
                // Album, artist and track ids arrive as numbers and are turned into strings to
                // match GetIdFromDatum, while playlist ids already are strings. A null list is
                // passed on as null, which Update turns into an empty list, clearing that kind.
                Update(updatedCollections, tagManager.Audio.Album, t.Result.Albums?.Select(id => id.ToString()));
                Update(updatedCollections, tagManager.Audio.Artist, t.Result.Artists?.Select(id => id.ToString()));
                Update(updatedCollections, tagManager.Playlist.Playlist, t.Result.Playlists);
                Update(updatedCollections, tagManager.Audio.Track, t.Result.Tracks?.Select(id => id.ToString()));
            });
        }

        private void Update(List<ITag> updatedCollections, ITag type, IEnumerable<string> ids)
        {
            // Only a kind whose UpdateFavourites call returns true is added to the list the caller
            // passed in.
            if (collections[type].UpdateFavourites((ids ?? Enumerable.Empty<string>()).ToList()))
            {
                updatedCollections.Add(type);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cancelling before disposing lets pending client calls see cancellation while the
                // source still exists.
                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Adapts the two delegates given in the constructor to the base collection's add and
        /// remove; the Task&lt;bool&gt; returned is the client call's own.
        /// </summary>
        private class Favourites : TidalFavouritesCollection
        {
            private readonly Func<string, Task<bool>> add;
            private readonly Func<string, Task<bool>> remove;

            public Favourites(ITag type, TidalClient client, CancellationToken cancellationToken, Action<bool> refreshCallback, Func<string, Task<bool>> add, Func<string, Task<bool>> remove)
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
