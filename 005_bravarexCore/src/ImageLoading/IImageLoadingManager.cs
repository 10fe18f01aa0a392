/*
 * Defines an image-loading service that subscribes to the Redux app store and clears its disk
 * cache, its memory cache or both, each as an awaitable Task; being IDisposable, its owner ends
 * its lifetime.
 */
using Redux;
using System;
using System.Threading.Tasks;

namespace bravarex.Core.ImageLoading
{
    public interface IImageLoadingManager : IDisposable
    {
        void Subscribe(IStore<AppState> store);
        Task ClearAllCaches();
        Task ClearDiskCache();
        Task ClearMemoryCache();
    }

    public static class ImageResources
    {
        /// <summary>
        /// All four image keys share the "res:" prefix.
        /// </summary>
        public const string kArtworkDefault = "res:Artwork.Default";
        public const string kArtworkDefaultWide = "res:Artwork.Default.Wide";
        public const string kArtistImageDefault = "res:ArtistImage.Default";
        public const string kProductDefault = "res:Product.Default";
    }
}
