// Favourites of a catalogue service: an item of its own browse tree has a favourite action URL (Browse.Favourites) that toggles it, and
// Audio.Favourited says whether it was one when its page was read; a toggle since then says what it is now.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace Airable.MediaEndpoint
{
    internal class AirableFavouritesManager : IAirableFavouritesManager, IDisposable
    {
        private readonly IAirableClient client;
        private readonly ITagManager tagManager;
        private readonly IBrowseTreeSupport browseTreeSupport;
        private readonly Subject<IEnumerable<ITag>> favouritesChanged = new Subject<IEnumerable<ITag>>();
        // The state each toggle left an item in, by its favourite action URL (an item read before the toggle still holds the old flag).
        private readonly ConcurrentDictionary<string, bool> toggled = new ConcurrentDictionary<string, bool>();

        public AirableFavouritesManager(IAirableClient client, ITagManager tagManager, IBrowseTreeSupport browseTreeSupport)
        {
            this.client = client;
            this.tagManager = tagManager;
            this.browseTreeSupport = browseTreeSupport;
        }

        public IObservable<IEnumerable<ITag>> WhenFavouritesChange => favouritesChanged;

        public bool CanFavourite(IMediaDatum datum)
        {
            return datum != null && browseTreeSupport.Supports(datum) && !string.IsNullOrEmpty(datum[tagManager.Browse.Favourites]?.Value);
        }

        public bool IsFavourited(IMediaDatum datum)
        {
            var url = datum?[tagManager.Browse.Favourites]?.Value;
            if (url != null && toggled.TryGetValue(url, out var state))
            {
                return state;
            }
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

            var url = datum[tagManager.Browse.Favourites].Value;
            if (!await client.MakeFavouriteRequest(url, CancellationToken.None))
            {
                return;
            }
            toggled[url] = shouldFavourite;
            favouritesChanged.OnNext(datum.Type);
        }

        public void Dispose()
        {
            favouritesChanged.Dispose();
        }
    }
}
