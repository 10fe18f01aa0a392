/*
 * Contract for tracking favourites across registered proxy media endpoints. It offers the same
 * CanFavourite, IsFavourited and SetFavourited trio for both IMediaDatum and IMediaMetadata items.
 * SetFavourited reports back through an Action callback rather than a return value, and
 * EventFavouritesChanged lets listeners react to changes.
 */
using System;
using CyreTro.Os.App;
using CyreTro.MediaEndpoint.Support;

namespace StreamingService
{
    public interface IMediaEndpointFavouritesManager
    {
        bool IsRegistered(IProxyMediaEndpoint aEndpoint);
        void Register(IProxyMediaEndpoint aEndpoint);
        void UnRegister(IProxyMediaEndpoint aEndpoint);

        bool CanFavourite(IMediaDatum aMediaDatum);
        bool IsFavourited(IMediaDatum aMediaDatum);
        void SetFavourited(IMediaDatum aMediaDatum, bool aState, Action aCallback);

        bool CanFavourite(IMediaMetadata aMediaMetadata);
        bool IsFavourited(IMediaMetadata aMediaMetadata);
        void SetFavourited(IMediaMetadata aMediaMetadata, bool aState, Action aCallback);

        event EventHandler EventFavouritesChanged;
    }
}
