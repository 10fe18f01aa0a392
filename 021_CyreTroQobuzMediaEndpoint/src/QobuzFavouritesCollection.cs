/*
 * Keeps an in-memory list of favourite ids for one tag type and reports whether a new snapshot
 * differs from the stored one. Subclasses add and remove favourites through the protected client,
 * while refreshing is handed to the callback given at construction. Reads return the stored ids
 * without calling the client, and Dispose empties them and drops the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using CyreTro.Qobuz.Client;

namespace CyreTro.Qobuz.MediaEndpoint
{
    internal abstract class QobuzFavouritesCollection : IFavouritesCollection, IDisposable
    {
        protected readonly IQobuzFavouriteClient client;
        private IEnumerable<string> favourites;
        private Action<bool> refreshCallback;

        public QobuzFavouritesCollection(ITag type, IQobuzFavouriteClient client, CancellationToken cancellationToken, Action<bool> refreshCallback)
        {
            this.client = client;
            this.refreshCallback = refreshCallback;

            this.Type = type;
            this.CancellationToken = cancellationToken;
            // Starting empty lets reads and the first UpdateFavourites work before any data
            // arrives.
            this.favourites = new string[0];
        }

        public ITag Type { get; }
        protected CancellationToken CancellationToken { get; }

        public abstract Task<bool> AddFavourite(string id);
        public abstract Task<bool> RemoveFavourite(string id);

        public IEnumerable<string> FavouriteIds => this.favourites;

        public Task<IEnumerable<string>> GetFavourites()
        {
            return Task.FromResult(this.FavouriteIds);
        }

        public void Refresh(bool forced)
        {
            // Only the forced flag is passed on; the callback decides what a refresh does.
            this.refreshCallback(forced);
        }

        public bool UpdateFavourites(IEnumerable<string> newFavourites)
        {
            // Except compares distinct values: stored {a,b} and new {b,c} give additions {c} and
            // removals {a}, so the result is true; a reorder or added duplicates alone gives
            // false.
            var additions = newFavourites.Except(this.FavouriteIds).ToArray();
            var removals = this.FavouriteIds.Except(newFavourites).ToArray();
            // The new sequence is kept as given, not copied.
            this.favourites = newFavourites;

            return additions.Any() || removals.Any();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.favourites = new string[0];
                this.refreshCallback = null;
            }
        }
    }
}
