/*
 * Declares a disposable folder provider that publishes tag collections through an observable and
 * lets callers check whether a media datum can be or is favourited, or change that state
 * asynchronously.
 */
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyreTro.TuneIn.MediaEndpoint
{
    public interface ITuneInFavouritesManager : IFolderProvider, IDisposable
    {
        IObservable<IEnumerable<ITag>> WhenFavouritesChange { get; }

        bool CanFavourite(IMediaDatum datum);
        bool IsFavourited(IMediaDatum datum);
        Task ToggleFavourited(IMediaDatum datum, bool shouldFavourite);
    }
}
