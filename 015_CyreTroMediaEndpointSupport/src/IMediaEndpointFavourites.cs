using System;
using System.Collections.Generic;

using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// Defines an entity that supports favouriting and unfavouriting media endpoints. It may batch operations, and
    /// require a token be filled in.
    /// </summary>
    public interface IMediaEndpointFavourites
    {
        /// <summary>
        /// Provides a signal for when the favourites have changed. The receiver will get the types of favourites
        /// that have changed between running batches. This is not thread safe, and as such, a synchronization
        /// barrier should be used to ensure thread safe observation of state.
        /// </summary>
        event EventHandler EventFavouritesChanged;

        /// <summary>
        /// Provides a <see cref="IObservable{T}"/> for when the favourites have changed. Updates are pushed to
        /// consumers as a batch, across any active observers.
        /// </summary>
        IObservable<IEnumerable<ITag>> WhenFavouritesChange { get; }

        /// <summary>
        /// Toggles whether or not the given <see cref="IMediaDatum"/> is a favourite. If not, it will favourite it,
        /// and if so it will unfavourite. This method will not block. The callback provided is not guaranteed to
        /// be serviced on the same thread it was called on.
        /// </summary>
        /// <remarks>This method is not thread safe since <see cref="IsFavourited"/> is not.</remarks>
        /// <param name="aMediaDatum">The <see cref="IMediaDatum"/> to favourite or unfavourite.</param>
        /// <param name="aState">The new state - true if it is to be favourited, false if not.</param>
        /// <param name="aCallback">The method to call when this method has finished.</param>
        void ToggleFavourited(IMediaDatum aMediaDatum, bool aState, Action aCallback);

        /// <summary>
        /// Returns whether or not the <see cref="IMediaDatum"/> provided is a favourite. If populateFavourites has run,
        /// if the data item's id is located in the favourites collection, it will return true, otherwise it will
        /// return false.
        /// </summary>
        /// <remarks>
        /// This is not thread safe and the updates from the callback need to be submitted from an appropriate
        /// synchronization context (i.e. the main message loop thread). Other methods are also not thread safe,
        /// so everything should be run through the synchronization context provided via
        /// <see cref="IOhApp.CreateSynchronizationContext"/>.
        /// </remarks>
        /// <returns>True if this item is a favourite, false if not, even if an error occured communicating with the server.</returns>
        bool IsFavourited(IMediaDatum aMediaDatum);

        /// <summary>
        /// Determines if an item can be favourited. For instance, if upon retrieving favourites for the datum, we
        /// receive a clear cut yes or no answer (i.e. the result is not cached or in flight), then we can favourite
        /// the item. 
        /// </summary>
        /// <remarks>This method is not thread safe due to <see cref="IsFavourited"/> not being thread safe.</remarks>
        /// <param name="aMediaDatum">The datum to check.</param>
        /// <returns>True if this is yes or no at the time of the call, false if not.</returns>
        bool CanFavourite(IMediaDatum aMediaDatum);
    }
}
