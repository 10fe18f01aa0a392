/*
 * Holds a cached list of favourite ids for one tag type and serves reads from that cache, not from
 * the client. Subclasses implement adding and removing favourites through the shared client.
 * Refresh passes its forced flag to the callback given at construction. UpdateFavourites swaps in
 * a new list and reports whether it changed. Disposal empties the cache and drops the callback.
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
    internal abstract class TidalFavouritesCollection : IFavouritesCollection
    {
        protected readonly TidalClient client;
        private Action<bool> refreshCallback;
        private IEnumerable<string> favourites;

        public TidalFavouritesCollection(
            ITag type,
            TidalClient client,
            CancellationToken cancellationToken,
            Action<bool> refreshCallback)
        {
            this.Type = type;
            this.CancellationToken = cancellationToken;
            this.client = client;
            this.refreshCallback = refreshCallback;
            // Starting empty means reads before the first update return an empty sequence.
            this.favourites = new string[0];
        }

        public ITag Type { get; }

        protected CancellationToken CancellationToken { get; }

        public IEnumerable<string> FavouriteIds
        {
            get { return this.favourites; }
        }

        public Task<IEnumerable<string>> GetFavourites()
        {
            // Returns an already completed task over the cached ids, so no request is made.
            return Task.FromResult(this.FavouriteIds);
        }

        public void Refresh(bool forced)
        {
            this.refreshCallback.Invoke(forced);
        }

        public bool UpdateFavourites(IEnumerable<string> newFavourites)
        {
            // Except is lazy, so ToArray takes both differences before the list is replaced below.
            // For example, old {a,b} and new {b,c} give added {c} and removed {a}, so the method
            // returns true.
            string[] added = newFavourites.Except(this.FavouriteIds).ToArray();
            string[] removed = this.FavouriteIds.Except(newFavourites).ToArray();

            this.favourites = newFavourites;

            return added.Any() || removed.Any();
        }

        public abstract Task<bool> AddFavourite(string id);

        public abstract Task<bool> RemoveFavourite(string id);

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool dispoing)
        {
            if (dispoing)
            {
                this.favourites = new string[0];
                this.refreshCallback = null;
            }
        }
    }
}
