using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    /// <summary>
    /// This interface defines a mechanism in which we can favourite and unfavourite items within a given end
    /// point and track their process. This interface is not thread safe and consumers should be aware
    /// that it may not be referentially transparent.
    /// </summary>
    public interface IFavouritesCollection : IDisposable
    {
        /// <summary>
        /// Gets the type of item this <see cref="IFavouritesCollection"/> instance holds. 
        /// </summary>
        ITag Type { get; }
        IEnumerable<string> FavouriteIds { get; }
        Task<bool> AddFavourite(string id);
        Task<bool> RemoveFavourite(string id);
        /// <summary>
        /// The forced flag is the only input; call from the same context as the other members.
        /// </summary>
        void Refresh(bool forced);
        /// <summary>
        /// The interface is not thread safe and may not be referentially transparent, so
        /// FavouriteIds read before this call may differ afterwards.
        /// </summary>
        bool UpdateFavourites(IEnumerable<string> newFavourites);
    }
}
