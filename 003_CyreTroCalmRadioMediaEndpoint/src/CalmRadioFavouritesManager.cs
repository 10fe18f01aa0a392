/*
 * Tracks which radio stations the signed-in user has favourited and answers whether a datum can
 * be, or already is, a favourite. The constructor wraps the client in one station collection,
 * registers it with the base class and forces a first refresh. Each refresh fetches favourite ids
 * from the client when credentials are authenticated and otherwise empties the collection. It
 * reports the collection's type as updated only when its contents change.
 */
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

using meldaTo;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.CalmRadio.MediaEndpoint
{
    internal class CalmRadioFavouritesManager : FavouritesManagerBase, ICalmRadioFavouritesManager
    {
        /// <summary>
        /// Three minutes, passed to the base class as its timeout.
        /// </summary>
        private static readonly TimeSpan kDefaultTimeout = TimeSpan.FromMinutes(3);

        private readonly meldaTo.ILog log;
        private readonly CalmRadioClient client;
        private readonly IBrowseTreeSupport browseTreeSupport;
        /// <summary>
        /// The only collection this manager creates; IsFavourited queries it and
        /// DoRefreshFavourites writes to it.
        /// </summary>
        private readonly IFavouritesCollection radioFavourites;
        private readonly CancellationTokenSource cancellationTokenSource;

        public CalmRadioFavouritesManager
            (meldaTo.ILog log
            , CalmRadioClient client
            , IBrowseTreeSupport browseTreeSupport
            , CancellationTokenSource cancellationTokenSource)
            : base(kDefaultTimeout)
        {
            this.log = log;
            this.client = client;
            this.browseTreeSupport = browseTreeSupport;
            this.cancellationTokenSource = cancellationTokenSource;

            // The collection gets a callback into RefreshFavourites so it can request its own
            // reload, and it uses the manager's cancellation token.
            radioFavourites = new RadioFavourites(this.client, this.cancellationTokenSource.Token, forceRefresh => RefreshFavourites(forceRefresh));

            RegisterFavourites(radioFavourites);
            // A forced refresh right after registration loads the favourites as soon as the
            // manager exists.
            RefreshFavourites(true);
        }

        public IEnumerable<string> FavouriteIds => collections[tagManager.Radio.Station].FavouriteIds;

        public override bool CanFavourite(IMediaDatum datum)
        {
            var canBrowse = browseTreeSupport.Supports(datum);
            ITag type = GetTypeFromDatum(datum);

            // A datum qualifies only if the browse tree supports it, its first type tag is a radio
            // station, and a collection is registered for that type.
            var canFavourite = canBrowse && type != null && collections.ContainsKey(type);

            return canFavourite;
        }

        public override bool IsFavourited(IMediaDatum datum)
        {
            var isFavourite = false;

            if (browseTreeSupport.Supports(datum))
            {
                var lFavouriteId = GetIdFromDatum(datum);
                isFavourite = radioFavourites.FavouriteIds.Contains(lFavouriteId);
            }

            return isFavourite;
        }

        protected override string GetIdFromDatum(IMediaDatum datum)
        {
            return browseTreeSupport.GetKeyId(datum);
        }

        protected override ITag GetTypeFromDatum(IMediaDatum datum)
        {
            // Only the first type tag is checked, so a datum whose station tag comes later yields
            // null.
            if (datum.Type.Any() && datum.Type.First() == tagManager.Radio.Station)
            {
                return tagManager.Radio.Station;
            }

            return null;
        }

        protected override Task DoRefreshFavourites(List<ITag> updatedCollections)
        {
            if (client.Credentials.IsAuthenticated)
            {
                return client
                    .GetFavourites(cancellationTokenSource.Token)
                    .ContinueWith(
                    t =>
                    {
                        // A cancelled fetch changes neither the favourites nor the updated list.
                        if (t.IsCanceled)
                        {
                            return;
                        }

                        if (t.IsFaulted)
                        {
                            // The failure is logged with its innermost exception and not rethrown,
                            // so the previous favourites stay in place.
                            log.With("CalmRadioFavouritesManager", "RefreshFavourites").Write("Failed to refresh user favourites", t.Exception.GetBaseException());
                            return;
                        }

                        var lFavourites = t.Result;

                        // The type is reported only when UpdateFavourites returns true.
                        if (radioFavourites.UpdateFavourites(lFavourites))
                        {
                            updatedCollections.Add(radioFavourites.Type);
                        }
                    },
                    cancellationTokenSource.Token);
            }
            else
            {
                // Without authentication, any stored favourites are replaced by an empty set.
                if (radioFavourites.UpdateFavourites(new string[] { }))
                {
                    updatedCollections.Add(radioFavourites.Type);
                }
            }

            return Task.FromResult(true);
        }
    }
}
