using Android.Widget;
using Android.Graphics.Drawables;
using Bumptech.Glide;
using Bumptech.Glide.Request;
using Bumptech.Glide.Request.Target;
using Android.Graphics;
using Android.OS;
using bravarex.ViewUtil;
using Bumptech.Glide.Load.Engine;
using System;
using System.Text;
using meldaTo;
using MvvmCross;
using CyreTro.Os.App;

namespace bravarex.Extensions
{
    /// <summary>
    /// Loads images into ImageViews from drawable names or URIs, with optional blur and fallbacks.
    /// </summary>
    public static class ImageViewExtensions
    {
        /**
         * Sets the image to that referred to by resourceName; if resourceName is null, empty,
         * or does not match a known product image, uses the resource identifier
         * fallbackResourceId (if provided) as an image resource identifier, or if that is
         * also null, uses the default image placeholder.
         */
        public static void SetImageResourceNamed(this ImageView imageView, string? resourceName, int? fallbackResourceId = null)
        {
            if(imageView == null)
            {
                return;
            }

            int imageResourceId = 0;
            if(!string.IsNullOrEmpty(resourceName))
            {
                StringBuilder scratch = new StringBuilder(resourceName!.Length);
                // A "res:" prefix is removed first, so "res:foo" and "foo" find the same drawable.
                string potentialPeldevioResourceName = resourceName.StartsWith(kFFImageLoadingResourcePrefix) ? resourceName.Substring(kFFImageLoadingResourcePrefix.Length) : resourceName;
                if (potentialPeldevioResourceName.StartsWith(kPinExternalPrefix))
                {
                    // I.e. pins.external.35mm
                    potentialPeldevioResourceName = "input_" + potentialPeldevioResourceName.Substring(kPinExternalPrefixLength + 1);
                    // Names ending in "3.5mm" all map to input_35mm, because dots become
                    // underscores below.
                    if(potentialPeldevioResourceName.EndsWith("3.5mm"))
                    {
                        potentialPeldevioResourceName = "input_35mm";
                    }
                }

                // Builds a drawable name: dots become underscores and letters are lowercased, e.g.
                // "Foo.Bar" becomes "foo_bar".
                foreach(char c in potentialPeldevioResourceName)
                {
                    if(c == '.')
                    {
                        scratch.Append('_');
                    }
                    else
                    {
                        scratch.Append(Char.ToLowerInvariant(c));
                    }
                }
                // GetIdentifier returns 0 when no drawable has that name.
                imageResourceId = imageView.Resources!.GetIdentifier(scratch.ToString(), "drawable", imageView.Context!.PackageName);
            }
            /* Above might return 0 if not found or if invalid, but SetImageResource() does handle it
             */
            if(imageResourceId == 0)
            {
                imageResourceId = fallbackResourceId != null ? fallbackResourceId.Value : Resource.Drawable.default_image;
            }
            imageView.SetImageResource(imageResourceId);
        }

        /**
         * Sets the image to the specified URI, applying an optional blur effect and showing a
         * placeholder/ error image as appropriate.
         */
        public static void SetNewImagePath(this ImageView imageView, string? imageUri, bool applyBlur = false,
            int placeholderResourceId = Resource.Drawable.default_image, int errorResourceId = Resource.Drawable.default_image)
        {
            if(imageView == null)
            {
                return;
            }

            if(string.IsNullOrEmpty(imageUri))
            {
                /* Stop any potential previous image loads */
                Glide.With(imageView).Clear(imageView);
            }
            else
            {
                if(!applyBlur && (int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.S)
                {
                    imageView.SetRenderEffect(null);
                }

                // "res:" URIs go to local drawables instead of Glide, with the error image as
                // fallback.
                if(imageUri.StartsWith(kFFImageLoadingResourcePrefix))
                {
                    imageView.SetImageResourceNamed(imageUri, errorResourceId);
                    return;
                }

                // The shared listener logs failures; Glide still applies the placeholder and error
                // images.
                var request = Glide.With(imageView).Load(imageUri!).Listener(kPeldevioGlideRequestErrorLogger);

                if(applyBlur)
                {
                    if((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.S)
                    {
                        // Android 12+ BlurEffect API (bypass Glide on this path)
                        var effect = RenderEffect.CreateBlurEffect(25, 25, Shader.TileMode.Mirror);
                        // This path sets a render effect on the view itself; it is cleared when a
                        // later image is loaded without blur.
                        imageView.SetRenderEffect(effect);
                    }
                    else
                    {
                        // RenderScript API via Glide transformation
                        errorResourceId = GetBlurredErrorResourceId(errorResourceId);
                        placeholderResourceId = GetBlurredPlaceholderResourceId(placeholderResourceId);
                        request = request.Transform(blurredTransformation);
                    }
                }

                request = request.Placeholder(placeholderResourceId)
                    .Error(errorResourceId);

                request!.Into(imageView);
            }
        }


        /* Fixes hues of blurred placeholder images to match current colour. */
        private static int GetBlurredPlaceholderResourceId(int placeholderResourceId)
        {
            switch (placeholderResourceId)
            {
                case Resource.Drawable.default_image:
                    return Resource.Drawable.blurred_default_image;
                case Resource.Drawable.device_choice_default:
                    return Resource.Drawable.device_choice_default_blurred;
                default:
                    return placeholderResourceId;
            }
        }

        private static int GetBlurredErrorResourceId(int errorResourceId)
        {
            switch (errorResourceId)
            {
                case Resource.Drawable.default_image:
                    return Resource.Drawable.blurred_default_image;
                case Resource.Drawable.device_choice_default:
                    return Resource.Drawable.device_choice_default_blurred;
                default:
                    return errorResourceId;
            }
        }

        /// <summary>
        /// Shared across all requests; the listener's StringBuilder is reused on every failure.
        /// </summary>
        private static readonly PeldevioGlideRequestListener kPeldevioGlideRequestErrorLogger = new PeldevioGlideRequestListener();
        private static readonly PeldevioBlurredTransformationViaRenderScript blurredTransformation = new PeldevioBlurredTransformationViaRenderScript();

        private class PeldevioGlideRequestListener : Java.Lang.Object, IRequestListener
        {
            private const int kInitialMessageCapacity = 1024;

            private readonly StringBuilder messageBuilder = new StringBuilder(kInitialMessageCapacity);
            private readonly Lazy<meldaTo.ILog> log = new Lazy<meldaTo.ILog>(() => Mvx.IoCProvider!.Resolve<meldaTo.ILog>()!);

            /// <summary>
            /// Logs the failed model and the message of the first GlideException among the causes.
            /// </summary>
            public bool OnLoadFailed(GlideException error, Java.Lang.Object? model, ITarget? target, bool isFirstResource)
            {
                // Cleared first so text from an earlier failure is not repeated.
                messageBuilder.Clear();
                messageBuilder.Append("Failed to load image: ").Append(model).AppendLine();

                /* Reasons for failure: e.g. HttpException("Request failed with response code: 403", ...)
                 * Example: Image might not exist, image might not be accessible because Download system setting is not set to permit.
                 */
                messageBuilder.Append("Reasons:").AppendLine();
                foreach(var potentialException in error.Causes)
                {
                    if (potentialException is GlideException glideException)
                    {
                        messageBuilder.Append(glideException.Message).AppendLine();
                        messageBuilder.AppendLine();
                        // Only the first GlideException cause is logged.
                        break;
                    }
                }
                log.Value!.With("GlideImageLoadingManager", "OnLoadFailed")!.Write(messageBuilder.ToString());

                /* Still allow set exception handling to run. */
                return false;
            }

            public bool OnResourceReady(Java.Lang.Object? p0, Java.Lang.Object? p1, ITarget? p2, Bumptech.Glide.Load.DataSource? p3, bool p4)
            {
                // False lets Glide put the loaded image into the target as usual.
                return false;
            }
        }

        /// <summary>
        /// Length of kPinExternalPrefix; the two must be changed together.
        /// </summary>
        private const int kPinExternalPrefixLength = 13;
        private const string kPinExternalPrefix = "pins.external";

        private const string kFFImageLoadingResourcePrefix = "res:";
    }
}
