/*
 * Contract for favourites grouped by type, where each type is keyed by an ITag: reading favourite
 * ids, setting a datum's favourited state, signalling a type to refresh, and observing which types
 * changed. Favourite checks come in both blocking and Task-returning forms.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    public interface IFavouritesManager : IDisposable
    {
        IEnumerable<ITag> SupportedFavouriteTypes { get; }
        Task<IEnumerable<string>> GetFavourites(ITag type);
        void Signal(ITag type);
        void Signal(ITag type, bool forceRefresh);
        Task<bool> SetFavourited(IMediaDatum datum, bool isFavourited);
        bool IsFavourited(IMediaDatum datum);
        bool CanFavourite(IMediaDatum datum);
        Task<bool> IsFavouritedAsync(IMediaDatum datum);
        Task<bool> CanFavouriteAsync(IMediaDatum datum);
        IObservable<IEnumerable<ITag>> WhenFavouritesChange { get; }
    }
}
