/*
 * Glide bitmap transformation that blurs images. It halves the image size, draws the source into a
 * pooled bitmap and blurs that bitmap in place with the RenderScript intrinsic blur. Without a
 * context, on an unsupported API level or after an exception, it returns either the source or the
 * unblurred downscaled copy. Its disk-cache key is a fixed byte string, fed to Glide's digest.
 */
using System;
using System.Security.Cryptography;
using System.Text;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Renderscripts;

using Math = System.Math;

namespace bravarex.ViewUtil
{
    /// <summary>
    /// Glide transformation that applies a blur to an image using RenderScript.
    /// </summary>
    public class PeldevioBlurredTransformationViaRenderScript : Bumptech.Glide.Load.Resource.Bitmap.BitmapTransformation
    {
        public const float kMinRadius = 25f;
        public const float kDefaultRadius = 25f;
        private const float kDefaultDownSampling = 0.5f;

        private readonly float radius;
        private readonly Context context;
        private readonly byte[] diskCacheKey;

        public PeldevioBlurredTransformationViaRenderScript() : this(Application.Context) { }
        public PeldevioBlurredTransformationViaRenderScript(Context context) : this(context, kDefaultRadius) { }

        public PeldevioBlurredTransformationViaRenderScript(Context context, float radius)
        {
            // Clamps the radius into 0 to 25: 40 becomes 25 and -3 becomes 0.
            this.radius = Math.Min(kDefaultRadius, Math.Max(radius, 0));
            this.context = context;
            diskCacheKey = Encoding.UTF8.GetBytes("Blur Transformation");
        }

        protected override Bitmap Transform(Bumptech.Glide.Load.Engine.BitmapRecycle.IBitmapPool pool, Bitmap imageToTransform, int desiredWidth, int desiredHeight)
        {
            // Example: a 1080x720 source gives a 540x360 destination taken from the pool.
            // desiredWidth and desiredHeight play no part in the size.
            int width = (int)(imageToTransform.Width * kDefaultDownSampling);
            int height = (int)(imageToTransform.Height * kDefaultDownSampling);
            Bitmap destBitmap = pool.Get(width, height, Bitmap.Config.Argb8888!);
            // The result may be the untouched source when Blur falls back, rather than the pooled
            // bitmap.
            return Bumptech.Glide.Load.Resource.Bitmap.BitmapResource.Obtain(BlurBitmap(context, imageToTransform, destBitmap, (float)radius), pool).Get();
        }

        public override void UpdateDiskCacheKey(Java.Security.MessageDigest digest)
        {
            // The same constant bytes go into the digest for every instance, whatever its radius.
            digest.Update(diskCacheKey);
        }

        private static Bitmap BlurBitmap(Context context, Bitmap source, Bitmap destination, float radius)
        {
            if (source == null)
            {
                return destination;
            }

            // The canvas draws into the pooled half-size bitmap, and the 0.5 scale makes the full
            // source, drawn at 0,0, fill it exactly.
            using (var canvas = new Canvas(destination))
            {
                // NOTE: We are relying on RenderScript here which is only supported
                // on API Levels >= 17. For unsupported levels the source bitmap is returned.
                canvas.Scale(kDefaultDownSampling, kDefaultDownSampling);
                // FilterBitmap smooths the downscale before the blur.
                canvas.DrawBitmap(source, 0, 0, new Paint { Flags = PaintFlags.FilterBitmap });

                try
                {
                    return Blur(context, source, destination, radius);
                }
                catch
                {
                    // On any failure the caller still gets the scaled-down, unblurred copy.
                    return destination;
                }
            }
        }

        private static Bitmap Blur(Context context, Bitmap source, Bitmap destination, float radius)
        {
            if (context == null)
            {
                return source;
            }

            // Always fails on API Level 31 upwards, and deprecated on 32 upwards
            var apiLevelIsSupported = (int)Android.OS.Build.VERSION.SdkInt >= 17 && (int)Android.OS.Build.VERSION.SdkInt < (int)Android.OS.BuildVersionCodes.S;
            CyreTro.Os.App.Do.DebugAssert(apiLevelIsSupported, "Attempting to apply a blurred transformation on an API level that doesn't support it");

            if (apiLevelIsSupported)
            {
                // Input and output allocations both wrap the destination bitmap, so the blur reads
                // the scaled copy and overwrites it.
                using (var renderScript = RenderScript.Create(context!))
                using (var script = ScriptIntrinsicBlur.Create(renderScript, Element.U8_4(renderScript)))
                using (var input = Allocation.CreateFromBitmap(renderScript, destination!, Allocation.MipmapControl.MipmapNone, AllocationUsage.Script))
                using (var output = Allocation.CreateFromBitmap(renderScript, destination!))
                {
                    // A radius of 0 passes the clamp above; if SetRadius rejects it, the exception
                    // reaches the catch in BlurBitmap.
                    script!.SetRadius(radius);
                    script.SetInput(input);
                    script.ForEach(output);
                    output.CopyTo(destination);

                    // Destroy releases the native RenderScript objects explicitly, before the
                    // using blocks dispose the managed wrappers.
                    output.Destroy();
                    input.Destroy();
                    script.Destroy();
                    renderScript.Destroy();
                }

                return destination!;
            }
            else
            {
                // Returning the full-size source here skips the downscaled copy altogether.
                return source;
            }
        }
    }
}
