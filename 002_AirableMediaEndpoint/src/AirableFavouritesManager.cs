// Favourites of a catalogue service: an item's favourite action URL (Browse.Favourites) toggles it, and
// Audio.Favourited says whether it is one.
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace Airable.MediaEndpoint
{
    internal class AirableFavouritesManager : IAirableFavouritesManager, IDisposable
    {
        private readonly IAirableClient client;
        private readonly ITagManager tagManager;
        private readonly Subject<IEnumerable<ITag>> favouritesChanged = new Subject<IEnumerable<ITag>>();

        public AirableFavouritesManager(IAirableClient client, ITagManager tagManager)
        {
            this.client = client;
            this.tagManager = tagManager;
        }

        public IObservable<IEnumerable<ITag>> WhenFavouritesChange => favouritesChanged;

        public bool CanFavourite(IMediaDatum datum)
        {
            return !string.IsNullOrEmpty(datum?[tagManager.Browse.Favourites]?.Value);
        }

        public bool IsFavourited(IMediaDatum datum)
        {
            return bool.TryParse(datum?[tagManager.Audio.Favourited]?.Value, out var favourited) && favourited;
        }

        /// <summary>
        /// The action URL toggles, so it is called only when the item is not yet in the state asked for.
        /// </summary>
        public async Task ToggleFavourited(IMediaDatum datum, bool shouldFavourite)
        {
            if (!CanFavourite(datum) || IsFavourited(datum) == shouldFavourite)
            {
                return;
            }

            await client.MakeFavouriteRequest(datum[tagManager.Browse.Favourites].Value, CancellationToken.None);
            favouritesChanged.OnNext(datum.Type);
        }

        public void Dispose()
        {
            favouritesChanged.Dispose();
        }
    }
}
