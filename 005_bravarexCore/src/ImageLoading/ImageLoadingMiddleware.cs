using System;
using bravarex.Core.Settings.Store;
using MvvmCross;
using Redux;

namespace bravarex.Core.ImageLoading
{
    /// <summary>
    /// Clears the platform's image caches when ClearImageCache is dispatched, then passes the
    /// action on.
    /// </summary>
    internal class ImageLoadingMiddleware
    {
        public Func<Dispatcher, Dispatcher> Dispatch(IStore<AppState> store)
        {
            return next => action =>
            {
                if (action is ClearImageCache)
                {
                    _ = Mvx.IoCProvider.Resolve<IImageLoadingManager>().ClearAllCaches();
                }
                return next(action);
            };
        }
    }
}
