/*
 * Keeps favourites per media type, each held by a registered IFavouritesCollection keyed by its
 * Type tag, while subclasses map a datum to a type and id and do the actual refresh work.
 * SetFavourited sends an add or remove to the matching collection, then forces that collection to
 * refresh and writes the favourited flag onto the datum when the operation reports success. Signal
 * refreshes one collection, or every collection when given the audio top tag. RefreshFavourites
 * limits subclass refreshes with a timeout and a lock-guarded in-progress flag, and publishes the
 * changed tags on WhenFavouritesChange once the subclass task completes. After Dispose, the
 * collections and subject are disposed, Signal returns immediately, and new subscribers get an
 * empty sequence.
 */
namespace CyreTro.MediaEndpoint.Support
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Threading.Tasks;

    using CyreTro.Os.App;

    public abstract class FavouritesManagerBase : IFavouritesManager, IDisposable
    {
        private readonly TimeSpan refreshTimeout;
        private readonly Subject<IEnumerable<ITag>> favouritesChangedObservable;
        private readonly object lockObject;

        protected readonly ITagManager tagManager;
        /// <summary>
        /// Lookups depend on ITag equality, because every method finds a collection by the tag that
        /// GetTypeFromDatum or the caller supplies.
        /// </summary>
        protected readonly Dictionary<ITag, IFavouritesCollection> collections;

        private bool disposed;
        private bool refreshInProgress;
        /// <summary>
        /// Starting at DateTime.MinValue makes the first RefreshFavourites call pass the timeout
        /// check even when it is not forced.
        /// </summary>
        private DateTime lastRefreshed;

        public FavouritesManagerBase(TimeSpan refreshTimeout)
        {
            this.refreshTimeout = refreshTimeout;
            this.tagManager = new TagManager();
            this.collections = new Dictionary<ITag, IFavouritesCollection>();
            this.favouritesChangedObservable = new Subject<IEnumerable<ITag>>();
            this.lockObject = new object();
            this.refreshInProgress = false;
            lastRefreshed = DateTime.MinValue;
        }

        public IEnumerable<ITag> SupportedFavouriteTypes
        {
            get { return this.collections.Keys; }
        }

        public IObservable<IEnumerable<ITag>> WhenFavouritesChange
        {
            get
            {
                // Once disposed, the subject itself is disposed, so callers get a sequence that
                // completes at once instead of the disposed subject.
                if (this.disposed)
                {
                    return Observable.Empty<IEnumerable<ITag>>();
                }

                return this.favouritesChangedObservable;
            }
        }

        protected abstract ITag GetTypeFromDatum(IMediaDatum datum);

        protected abstract string GetIdFromDatum(IMediaDatum datum);

        public abstract bool IsFavourited(IMediaDatum datum);

        public abstract bool CanFavourite(IMediaDatum datum);

        protected abstract Task DoRefreshFavourites(List<ITag> updatedCollections);

        public void RegisterFavourites(IFavouritesCollection collection)
        {
            RegisterFavourites(new[] {collection});
        }

        public void RegisterFavourites(IEnumerable<IFavouritesCollection> collections)
        {
            foreach (var collection in collections)
            {
                // Dictionary.Add throws on a second collection with the same Type, and collections
                // added earlier in the sequence stay registered.
                this.collections.Add(collection.Type, collection);
            }
        }

        public virtual Task<IEnumerable<string>> GetFavourites(ITag type)
        {
            if (this.collections.ContainsKey(type))
            {
                return Task.FromResult(collections[type].FavouriteIds);
            }

            throw new InvalidOperationException("FavouritesManager attempted to get the favourites for: " + type + ", but contains not collection for that type.");
        }

        public void Signal(ITag type)
        {
            Signal(type, false);
        }

        public void Signal(ITag type, bool forcedRefresh)
        {
            if (this.disposed)
            {
                return;
            }

            if (this.collections.ContainsKey(type))
            {
                collections[type].Refresh(forcedRefresh);
                return;
            }

            // The exact-type match above is tried first, so the audio top tag only acts as a
            // wildcard when no collection is registered under it.
            if (type.Id == this.tagManager.Audio.Top.Id)
            {
                foreach (var collection in this.collections)
                {
                    collection.Value.Refresh(forcedRefresh);
                }
                return;
            }

            throw new InvalidOperationException("FavouritesManager attempted to signal the favourites for: " + type + ", but contains not collection for that type.");
        }

        public virtual Task<bool> SetFavourited(IMediaDatum datum, bool shouldFavourite)
        {
            var type = GetTypeFromDatum(datum);
            var id = GetIdFromDatum(datum);

            // When no collection matches, this already-completed false task still runs the
            // continuation, which then returns false and leaves the datum untouched.
            var addOrRemoveTask = Task.FromResult(false);

            if (collections.ContainsKey(type))
            {
                if (shouldFavourite)
                {
                    addOrRemoveTask = collections[type].AddFavourite(id);
                }
                else
                {
                    addOrRemoveTask = collections[type].RemoveFavourite(id);
                }
            }

            // The refresh runs before t.Result is read, so it happens even when the add or remove
            // reported false or faulted. A fault rethrows from t.Result and faults the returned
            // task.
            return addOrRemoveTask.ContinueWith((t) =>
            {
                IFavouritesCollection collection;
                if (collections.TryGetValue(type, out collection))
                {
                    collection.Refresh(true);
                }

                if (t.Result)
                {
                    SetFavouriteState(datum, shouldFavourite);
                }

                return t.Result;
            });
        }

        public virtual Task<bool> IsFavouritedAsync(IMediaDatum datum)
        {
            return Task.FromResult(IsFavourited(datum));
        }

        public virtual Task<bool> CanFavouriteAsync(IMediaDatum datum)
        {
            return Task.FromResult(CanFavourite(datum));
        }

        protected void OnFavouritesChanged(ITag collectionChanged)
        {
            OnFavouritesChanged(new[] { collectionChanged });
        }

        protected void OnFavouritesChanged(IEnumerable<ITag> collectionsChanged)
        {
            this.favouritesChangedObservable.OnNext(collectionsChanged);
        }

        protected Task<bool> RefreshFavourites(bool forcedRefresh)
        {
            var updatedCollections = new List<ITag>();

            // With a five-minute timeout, a refresh three minutes ago and no force, this returns
            // false; at six minutes it goes ahead.
            if (((DateTime.Now - lastRefreshed).TotalMinutes > this.refreshTimeout.TotalMinutes) || forcedRefresh)
            {
                lock (lockObject)
                {
                    // The check and set happen under one lock, so only one DoRefreshFavourites
                    // runs at a time and concurrent callers get false.
                    if (refreshInProgress)
                    {
                        return Task.FromResult(false);
                    }
                    else
                    {
                        refreshInProgress = true;
                    }
                }

                // The timestamp is taken when the refresh starts, so a refresh that fails still
                // delays the next unforced one.
                lastRefreshed = DateTime.Now;

                // This is not awaited, so true means a refresh started, not that it finished.
                // ContinueWith runs whether the subclass task succeeds or faults, so the flag is
                // always cleared. The subclass fills updatedCollections, and an empty list raises
                // no notification.
                DoRefreshFavourites(updatedCollections).ContinueWith((_) =>
                {
                    lock (lockObject)
                    {
                        refreshInProgress = false;
                    }

                    if (updatedCollections.Any())
                    {
                        OnFavouritesChanged(updatedCollections);
                    }
                });

                return Task.FromResult(true);
            }

            return Task.FromResult(false);
        }

        private void SetFavouriteState(IMediaDatum datum, bool isFavourited)
        {
            // Only MediaDatum instances receive the flag, stored as the text of bool.ToString, for
            // example "True".
            var dictionary = datum as MediaDatum;
            if (dictionary != null)
            {
                dictionary.Add(this.tagManager.Audio.Favourited, isFavourited.ToString(), false);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The flag is set first, so Signal and WhenFavouritesChange stop reaching the
                // collections and subject that are disposed below.
                this.disposed = true;

                foreach (IFavouritesCollection collection in collections.Values)
                {
                    collection.Dispose();
                }

                // Clearing the dictionary also empties SupportedFavouriteTypes, and later lookups
                // throw or find nothing.
                collections.Clear();

                favouritesChangedObservable.Dispose();
            }
        }
    }

}
