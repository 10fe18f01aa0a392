/*
 * Declares the building blocks an Airable media endpoint is put together from. Two delegates build
 * a datum factory and a playlist manager, and a flags enum holds endpoint options. Interfaces
 * cover turning Airable objects into media datums and tracking favourites and playlist changes.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;

using Airable.V1.Commands;
using Airable.V1.Objects;

using CyreTro.Os.App;
using CyreTro.Os.App.Pins;
using CyreTro.MediaEndpoint;
using CyreTro.MediaEndpoint.Support;

namespace Airable.MediaEndpoint
{
    /// <summary>
    /// The flag is passed through so the built factory can decide whether to attach pin information
    /// to containers.
    /// </summary>
    public delegate IAirableMediaDatumFactory DatumFactoryFactory(ITagManager tagManager, string deviceId, IBrowseTreeSupport browseTreeSupport, bool disableContainerPins);

    /// <summary>
    /// Each value is a distinct bit, so options combine with bitwise OR; None (zero) means no
    /// option is set.
    /// </summary>
    [System.Flags]
    public enum EAirableEndpointOptions
    {
        None                    = 0,
        DisableContainerPins    = 1 << 0,
        RadioOnly               = 1 << 1,
        RssFeedBrowseSectionAsPageable = 1 << 2,
    }

    public interface IAirableMediaDatumFactory
    {
        IMediaDatum CreateContainer(IAirableObject obj, int index);
    }

    public interface IAirableFavouritesManager
    {
        bool CanFavourite(IMediaDatum datum);
        bool IsFavourited(IMediaDatum datum);
        Task ToggleFavourited(IMediaDatum datum, bool shouldFavourite);

        IObservable<IEnumerable<ITag>> WhenFavouritesChange { get; }
    }

    public interface IAirablePlaylistManager : IMediaEndpointPlaylists
    {
        IObservable<object> WhenPlaylistsChanged { get; }
    }

    public delegate IAirablePlaylistManager PlaylistManagerFactory(IAirableClient client, ITagManager tagManager);
}
