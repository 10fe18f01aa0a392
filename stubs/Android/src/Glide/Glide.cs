// Stand-in of Bumptech.Glide: loads an image from its URI (http(s) or file) off the main thread, decodes it and sets it
// on the ImageView on the main-thread queue; placeholder, error image, listener and transformation as requested.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using Bumptech.Glide.Load.Engine;
using Bumptech.Glide.Request;
using Bumptech.Glide.Request.Target;

namespace Bumptech.Glide
{
    public class Glide : Java.Lang.Object
    {
        private static readonly Glide sGlide = new Glide();

        public static RequestManager With(View view) => new RequestManager();
        public static Glide Get(Android.Content.Context context) => sGlide;

        // The stand-in keeps no cache of images (each load fetches anew), so there is nothing to clear.
        public void ClearMemory() { }
        public void ClearDiskCache() { }
    }

    public class RequestManager : Java.Lang.Object
    {
        // Each view's last request, kept once loaded: a clear puts the request's placeholder back, as Glide does.
        internal static readonly ConditionalWeakTable<ImageView, RequestBuilder> Requests = new ConditionalWeakTable<ImageView, RequestBuilder>();

        public RequestBuilder Load(string @string) => new RequestBuilder(@string);

        public void Clear(View view)
        {
            if (view is ImageView image && Requests.TryGetValue(image, out var request))
            {
                Requests.Remove(image);
                image.SetImageResource(request.iPlaceholder);
            }
        }
    }

    public class RequestBuilder : Java.Lang.Object
    {
        private static readonly HttpClient sClient = new HttpClient(new Xamarin.Android.Net.AndroidClientHandler());
        private readonly string iUri;
        private IRequestListener iListener;
        internal int iPlaceholder;
        private int iError;

        internal RequestBuilder(string aUri) { iUri = aUri; }

        public RequestBuilder Listener(IRequestListener requestListener) { iListener = requestListener; return this; }
        /// <summary>
        /// The transformation is ignored in this stub, so the image is shown as decoded; Glide
        /// applies it before display.
        /// </summary>
        public RequestBuilder Transform(Load.Resource.Bitmap.BitmapTransformation transformation) => this;
        public RequestBuilder Placeholder(int resourceId) { iPlaceholder = resourceId; return this; }
        public RequestBuilder Error(int resourceId) { iError = resourceId; return this; }

        public void Into(ImageView view)
        {
            RequestManager.Requests.AddOrUpdate(view, this);
            view.SetImageResource(iPlaceholder);
            Task.Run(async () =>
            {
                var uri = new Uri(iUri);
                // Only file URIs and HTTP URIs are read, each time afresh; a string that is not an
                // absolute URI throws inside the task and so takes the error path.
                var data = uri.IsFile ? await File.ReadAllBytesAsync(uri.LocalPath) : await sClient.GetByteArrayAsync(uri);
                return BitmapFactory.DecodeByteArray(data, 0, data.Length) ?? throw new GlideException("no image at " + iUri, new List<Exception>());
            }).ContinueWith(t => MainThread.Post(() =>
            {
                if (!RequestManager.Requests.TryGetValue(view, out var request) || request != this) return;
                if (t.IsCompletedSuccessfully)
                {
                    // The listener gets a null target and DataSource.Remote even for a file here;
                    // Glide passes the request's target and the actual source.
                    if (iListener?.OnResourceReady(t.Result, new Java.Lang.String(iUri), null, Load.DataSource.Remote, true) != true) view.SetImageBitmap(t.Result);
                }
                else if (iListener?.OnLoadFailed(new GlideException(t.Exception.InnerException.Message, new List<Exception> { t.Exception.InnerException }), new Java.Lang.String(iUri), null, true) != true)
                {
                    view.SetImageResource(iError);
                }
            }));
        }
    }
}

namespace Bumptech.Glide.Load
{
    public sealed class DataSource : Java.Lang.Object
    {
        private DataSource() { }
        public static DataSource Remote { get; } = new DataSource();
    }
}

namespace Bumptech.Glide.Load.Engine
{
    public class GlideException : Exception
    {
        public GlideException(string message, IList<Exception> causes) : base(message) { Causes = causes; }
        public IList<Exception> Causes { get; }
    }
}

namespace Bumptech.Glide.Load.Engine.BitmapRecycle
{
    public interface IBitmapPool
    {
        Bitmap Get(int width, int height, Bitmap.Config config);
    }
}

namespace Bumptech.Glide.Load.Resource.Bitmap
{
    public abstract class BitmapTransformation : Java.Lang.Object
    {
        protected abstract Android.Graphics.Bitmap Transform(Engine.BitmapRecycle.IBitmapPool pool, Android.Graphics.Bitmap toTransform, int outWidth, int outHeight);
        public abstract void UpdateDiskCacheKey(Java.Security.MessageDigest messageDigest);
    }

    public class BitmapResource : Java.Lang.Object
    {
        private readonly Android.Graphics.Bitmap iBitmap;
        private BitmapResource(Android.Graphics.Bitmap aBitmap) { iBitmap = aBitmap; }
        public static BitmapResource Obtain(Android.Graphics.Bitmap bitmap, Engine.BitmapRecycle.IBitmapPool bitmapPool) => bitmap == null ? null : new BitmapResource(bitmap);
        public Android.Graphics.Bitmap Get() => iBitmap;
    }
}

namespace Bumptech.Glide.Request
{
    public interface IRequestListener
    {
        bool OnLoadFailed(GlideException e, Java.Lang.Object model, ITarget target, bool isFirstResource);
        bool OnResourceReady(Java.Lang.Object resource, Java.Lang.Object model, ITarget target, Load.DataSource dataSource, bool isFirstResource);
    }
}

namespace Bumptech.Glide.Request.Target
{
    public interface ITarget
    {
    }
}
