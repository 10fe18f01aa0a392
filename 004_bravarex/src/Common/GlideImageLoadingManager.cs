// The platform image loading manager: clears Glide's memory and disk caches.
using System.Threading.Tasks;
using bravarex.Core;
using bravarex.Core.ImageLoading;
using Bumptech.Glide;
using Redux;

namespace bravarex
{
    internal class GlideImageLoadingManager : IImageLoadingManager
    {
        // Glide keeps no state of the store; images are loaded as views ask for them.
        public void Subscribe(IStore<AppState> store)
        {
        }

        public async Task ClearAllCaches()
        {
            await ClearMemoryCache();
            await ClearDiskCache();
        }

        // Glide clears its disk cache off the main thread.
        public Task ClearDiskCache() => Task.Run(() => Glide.Get(Application.Context).ClearDiskCache());

        // Glide clears its memory cache on the main thread.
        public Task ClearMemoryCache()
        {
            var done = new TaskCompletionSource();
            new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() =>
            {
                Glide.Get(Application.Context).ClearMemory();
                done.SetResult();
            });
            return done.Task;
        }

        public void Dispose()
        {
        }
    }
}
