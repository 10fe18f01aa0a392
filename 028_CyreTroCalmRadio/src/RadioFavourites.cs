using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.CalmRadio
{
    /// <summary>
    /// The ids of the user's favourite channels (radio stations); adding and removing go to the service,
    /// refreshing to the owner's callback.
    /// </summary>
    public class RadioFavourites : IFavouritesCollection
    {
        private static readonly ITag kType = new TagManager().Radio.Station;
        private readonly CalmRadioClient iClient;
        private readonly CancellationToken iCancellationToken;
        private Action<bool> iRefresh;
        private IEnumerable<string> iFavourites = new string[0];

        public RadioFavourites(CalmRadioClient aClient, CancellationToken aCancellationToken, Action<bool> aRefresh)
        {
            iClient = aClient;
            iCancellationToken = aCancellationToken;
            iRefresh = aRefresh;
        }

        public ITag Type => kType;

        public IEnumerable<string> FavouriteIds => iFavourites;

        public async Task<bool> AddFavourite(string id)
        {
            await iClient.AddFavourite(id, iCancellationToken);
            return true;
        }

        public async Task<bool> RemoveFavourite(string id)
        {
            await iClient.RemoveFavourite(id, iCancellationToken);
            return true;
        }

        public void Refresh(bool forced)
        {
            iRefresh?.Invoke(forced);
        }

        /// <summary>
        /// Takes the new ids; true when they differ from the current ones as a set.
        /// </summary>
        public bool UpdateFavourites(IEnumerable<string> newFavourites)
        {
            var updated = newFavourites.ToList();
            var changed = !new HashSet<string>(updated).SetEquals(iFavourites);
            iFavourites = updated;
            return changed;
        }

        public void Dispose()
        {
            iRefresh = null;
            iFavourites = new string[0];
        }
    }
}
