// Stand-in of the smaller AndroidX libraries the app uses: Core (compat helpers, NestedScrollView), AppCompat widgets,
// ConstraintLayout, CardView, SwipeRefreshLayout, Transitions and Lifecycle.
using System;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static int GetColor(Context context, int id) => context.Resources.GetColor(id, null);
        public static ColorStateList GetColorStateList(Context context, int id) => context.GetColorStateList(id);
        public static Java.Util.Concurrent.IExecutor GetMainExecutor(Context context) => new MainExecutor();

        private sealed class MainExecutor : Java.Lang.Object, Java.Util.Concurrent.IExecutor
        {
            public void Execute(Java.Lang.IRunnable command) => MainThread.Post(command.Run);
        }
    }
}

namespace Java.Util.Concurrent
{
    public interface IExecutor
    {
        void Execute(Java.Lang.IRunnable command);
    }
}

namespace AndroidX.Core.OS
{
    public static class ConfigurationCompat
    {
        /// <summary>
        /// The configuration is ignored and the list holds only the default locale, whereas
        /// AndroidX reads the configuration's own locale list.
        /// </summary>
        public static LocaleListCompat GetLocales(Configuration configuration) => new LocaleListCompat();
    }

    public class LocaleListCompat : Java.Lang.Object
    {
        public Java.Util.Locale Get(int index) => index == 0 ? Java.Util.Locale.Default : null;
    }
}

namespace AndroidX.Core.Widget
{
    public class NestedScrollView : FrameLayout
    {
        public NestedScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class AppCompatSeekBar : SeekBar
    {
        public AppCompatSeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class SearchView : Android.Widget.SearchView
    {
        public SearchView(Context context) : base(context) { }
        public SearchView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace AndroidX.AppCompat.View
{
    public class ContextThemeWrapper : Android.Views.ContextThemeWrapper
    {
        public ContextThemeWrapper(Context @base, int themeResId) : base(@base, themeResId) { }
    }
}

namespace AndroidX.ConstraintLayout.Widget
{
    public class ConstraintLayout : ViewGroup
    {
        public ConstraintLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace AndroidX.CardView.Widget
{
    public class CardView : FrameLayout
    {
        public CardView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public int CardBackgroundColor { get; private set; }
        public void SetCardBackgroundColor(int color) => CardBackgroundColor = color;
    }
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
    public class SwipeRefreshLayout : ViewGroup
    {
        private IOnRefreshListener iListener;

        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public interface IOnRefreshListener
        {
            void OnRefresh();
        }

        public bool Refreshing { get; set; }

        /// <summary>
        /// The listener is kept but never called, since no pull gesture happens here, unlike the
        /// AndroidX widget, which calls it when the user pulls to refresh.
        /// </summary>
        public void SetOnRefreshListener(IOnRefreshListener listener) => iListener = listener;
    }
}

namespace AndroidX.Transitions
{
    public class Transition : Java.Lang.Object
    {
        public Transition SetDuration(long duration) => this;
        public Transition AddTarget(View target) => this;
    }

    public class Slide : Transition
    {
        public Slide(int slideEdge) { }
    }

    // Changes take effect at once: there are no frames to animate.
    public static class TransitionManager
    {
        public static void BeginDelayedTransition(ViewGroup sceneRoot, Transition transition) { }
    }
}

namespace AndroidX.Lifecycle
{
    public interface ILifecycleOwner
    {
    }
}

namespace AndroidX.Core.Widget
{
    public static class ImageViewCompat
    {
        public static void SetImageTintList(ImageView view, ColorStateList tintList) => view.ImageTintList = tintList;
    }
}

namespace AndroidX.Core.View
{
    public static class ViewCompat
    {
    }
}

namespace AndroidX.Core.Util
{
    public static class ObjectsCompat
    {
    }
}

namespace AndroidX.Core.Provider
{
    public static class DocumentsContractCompat
    {
    }
}

namespace AndroidX.ConstraintLayout.Widget
{
    // Keeps the vertical constraints set on it; applying it lays nothing out (the stand-in draws nothing).
    public class ConstraintSet : Java.Lang.Object
    {
        public const int Top = 3;
        public const int Bottom = 4;
        private readonly System.Collections.Generic.Dictionary<(int, int), (int, int)> iConnections = new System.Collections.Generic.Dictionary<(int, int), (int, int)>();

        /// <summary>
        /// Copies nothing in this stub, whereas ConstraintSet.clone in ConstraintLayout copies the
        /// constraints of the layout's children.
        /// </summary>
        public void Clone(ConstraintLayout constraintLayout) { }
        public void Clear(int viewId, int anchor) => iConnections.Remove((viewId, anchor));
        public void Connect(int startID, int startSide, int endID, int endSide) => iConnections[(startID, startSide)] = (endID, endSide);
        public void ApplyTo(ConstraintLayout constraintLayout) => constraintLayout.RequestLayout();
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatDelegate : Java.Lang.Object
    {
        public const int ModeNightFollowSystem = -1;
        public const int ModeNightNo = 1;
        public const int ModeNightYes = 2;

        public static int DefaultNightMode { get; set; } = ModeNightFollowSystem;
    }
}

namespace Org.Json
{
    public class JSONArray : Java.Lang.Object
    {
        private readonly System.Text.Json.Nodes.JsonArray iArray;

        public JSONArray() { iArray = new System.Text.Json.Nodes.JsonArray(); }
        /// <summary>
        /// Malformed text makes JsonNode.Parse throw System.Text.Json's JsonException, not
        /// JSONException as Org.Json does; JSONException is thrown only for well-formed JSON that
        /// is not an array.
        /// </summary>
        public JSONArray(string json) { iArray = System.Text.Json.Nodes.JsonNode.Parse(json) as System.Text.Json.Nodes.JsonArray ?? throw new JSONException(json); }

        public JSONArray Put(string value) { iArray.Add(value); return this; }
        public int Length() => iArray.Count;
        public string GetString(int index) => iArray[index]?.ToString() ?? throw new JSONException("JSONArray[" + index + "] is null");
        public override string ToString() => iArray.ToJsonString();
    }

    public class JSONException : System.Exception
    {
        public JSONException(string message) : base(message) { }
    }
}
