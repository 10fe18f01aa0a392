// Stand-in of Android.Graphics (+Drawables), Android.Renderscripts, Android.Animation and Android.Provider: plain value holders; nothing is drawn
// (a decoded image keeps its size).
using System;
using System.Buffers.Binary;
using Android.Content;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int iArgb;
        public Color(int argb) { iArgb = argb; }
        public static Color Red => new Color(unchecked((int)0xFFFF0000));
        public static Color White => new Color(-1);
        public static Color Transparent => new Color(0);
        public int ToArgb() => iArgb;
        public static implicit operator int(Color aColour) => aColour.iArgb;
    }

    public class ColorFilter : Java.Lang.Object
    {
    }

    public class PorterDuffColorFilter : ColorFilter
    {
        /// <summary>
        /// The colour and mode are dropped, so the filter records nothing.
        /// </summary>
        public PorterDuffColorFilter(Color color, PorterDuff.Mode mode) { }
    }

    public class PointF : Java.Lang.Object
    {
        public PointF(float x, float y) { X = x; Y = y; }
        public float X { get; set; }
        public float Y { get; set; }
    }

    public class Bitmap : Java.Lang.Object
    {
        public sealed class Config : Java.Lang.Object
        {
            public static Config Argb8888 { get; } = new Config();
        }

        public Bitmap(int width, int height) { Width = width; Height = height; }
        public int Width { get; }
        public int Height { get; }
    }

    public static class BitmapFactory
    {
        private static readonly byte[] kPngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        // A PNG's size, read from its header (IHDR); data that is no PNG decodes to null, as Android answers for data it can't decode.
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            var png = data.AsSpan(offset, length);
            // Only PNG headers are read. JPEG, WebP or GIF data give null here, though Android
            // decodes them, and no pixels are kept.
            if (length < 24 || !png.StartsWith(kPngSignature) || !png.Slice(12, 4).SequenceEqual("IHDR"u8)) return null;
            return new Bitmap(BinaryPrimitives.ReadInt32BigEndian(png.Slice(16)), BinaryPrimitives.ReadInt32BigEndian(png.Slice(20)));
        }
    }

    [Flags]
    public enum PaintFlags
    {
        FilterBitmap = 2
    }

    public class Paint : Java.Lang.Object
    {
        public PaintFlags Flags { get; set; }
    }

    public class Canvas : Java.Lang.Object
    {
        public Canvas(Bitmap bitmap) { }
        public void Scale(float sx, float sy) { }
        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) { }
    }

    public static class Shader
    {
        public enum TileMode
        {
            Clamp = 0,
            Mirror = 2
        }
    }

    public static class PorterDuff
    {
        public enum Mode
        {
            SrcIn = 5,
            SrcAtop = 9
        }
    }

    public class RenderEffect : Java.Lang.Object
    {
        public static RenderEffect CreateBlurEffect(float radiusX, float radiusY, Shader.TileMode edgeTreatment) => new RenderEffect();
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        internal string ResourceName { get; set; }
        public Android.Graphics.Rect Bounds { get; private set; }
        public void SetBounds(int left, int top, int right, int bottom) => Bounds = new Android.Graphics.Rect(left, top, right, bottom);
        public virtual void Draw(Android.Graphics.Canvas canvas) { }
        /// <summary>
        /// Always -1, which Android gives only for drawables with no size of their own. An Android
        /// bitmap drawable reports its bitmap's size.
        /// </summary>
        public int IntrinsicWidth => -1;
        public int IntrinsicHeight => -1;
        public ColorFilter ColorFilter { get; private set; }
        public void SetColorFilter(ColorFilter colorFilter) => ColorFilter = colorFilter;
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Android.Graphics.Color color) { Color = color; }
        public Android.Graphics.Color Color { get; }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Android.Graphics.Bitmap bitmap) { Bitmap = bitmap; }
        public Android.Graphics.Bitmap Bitmap { get; }
    }
}

namespace Android.Graphics
{
    public class Rect : Java.Lang.Object
    {
        public Rect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public int Left { get; }
        public int Top { get; }
        public int Right { get; }
        public int Bottom { get; }
    }
}

namespace Android.Renderscripts
{
    [Flags]
    public enum AllocationUsage
    {
        Script = 1
    }

    public class RenderScript : Java.Lang.Object
    {
        public static RenderScript Create(Context ctx) => new RenderScript();
        public void Destroy() { }
    }

    public class Element : Java.Lang.Object
    {
        public static Element U8_4(RenderScript rs) => new Element();
    }

    public class Allocation : Java.Lang.Object
    {
        public enum MipmapControl
        {
            MipmapNone = 0
        }

        private readonly Android.Graphics.Bitmap iBitmap;
        private Allocation(Android.Graphics.Bitmap aBitmap) { iBitmap = aBitmap; }
        public static Allocation CreateFromBitmap(RenderScript rs, Android.Graphics.Bitmap b) => new Allocation(b);
        public static Allocation CreateFromBitmap(RenderScript rs, Android.Graphics.Bitmap b, MipmapControl mips, AllocationUsage usage) => new Allocation(b);
        public void CopyTo(Android.Graphics.Bitmap b) { }
        public void Destroy() { }
    }

    // The blur keeps the pixels as they are: the stand-in draws nothing.
    public class ScriptIntrinsicBlur : Java.Lang.Object
    {
        public static ScriptIntrinsicBlur Create(RenderScript rs, Element e) => new ScriptIntrinsicBlur();
        public void SetRadius(float radius) { }
        public void SetInput(Allocation ain) { }
        public void ForEach(Allocation aout) { }
        public void Destroy() { }
    }
}

namespace Android.Animation
{
    public interface ITypeEvaluator
    {
    }

    public class ArgbEvaluator : Java.Lang.Object, ITypeEvaluator
    {
    }

    // Sets the property to its end value when started (the stand-in has no frames to animate).
    public class ObjectAnimator : Java.Lang.Object
    {
        private readonly Action iEnd;
        private ObjectAnimator(Action aEnd) { iEnd = aEnd; }

        public static ObjectAnimator OfObject(Java.Lang.Object target, string propertyName, ITypeEvaluator evaluator, params Java.Lang.Object[] values)
            => new ObjectAnimator(() =>
            {
                // Only a View's backgroundColor with an Integer as the last value is applied. Any
                // other target or property is left unchanged, where Android animates any property
                // that has a setter.
                if (target is Android.Views.View view && propertyName == "backgroundColor" && values[values.Length - 1] is Java.Lang.Integer colour)
                {
                    view.SetBackgroundColor(new Android.Graphics.Color(colour.IntValue()));
                }
            });

        public ObjectAnimator SetDuration(long duration) => this;
        /// <summary>
        /// Start applies the end value at once and SetDuration is ignored, while Android reaches
        /// that value only after the duration. Cancel cannot undo it.
        /// </summary>
        public void Start() => iEnd();
        public void Cancel() { }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
    }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
    }
}
