// Stand-in of Android.Views: the view tree, its listeners and input events, and the LayoutInflater that builds views from the app's layout XML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    [Flags]
    public enum SoftInput
    {
        AdjustResize = 16,
        AdjustPan = 32
    }

    [Flags]
    public enum GravityFlags
    {
        Left = 3,
        Top = 48,
        Center = 17
    }

    public enum Keycode
    {
        Back = 4,
        VolumeUp = 24,
        VolumeDown = 25
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2
    }

    public enum DragAction
    {
        Started = 1,
        Location = 2,
        Drop = 3,
        Ended = 4
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    public class MotionEvent : Java.Lang.Object
    {
        private readonly float iX, iY;
        public MotionEvent(MotionEventActions action, float x, float y) { Action = action; iX = x; iY = y; }
        public MotionEventActions Action { get; }
        /// <summary>
        /// RawX and RawY give the same numbers as GetX and GetY here; on Android the raw ones are
        /// on the screen and the others relative to the view.
        /// </summary>
        public float RawX => iX;
        public float RawY => iY;
        public float GetX() => iX;
        public float GetY() => iY;
    }

    public class DragEvent : Java.Lang.Object
    {
        public DragEvent(DragAction action, Java.Lang.Object localState, float x, float y) { Action = action; LocalState = localState; X = x; Y = y; }
        public DragAction Action { get; }
        public Java.Lang.Object LocalState { get; }
        public float X { get; }
        public float Y { get; }
        public float GetX() => X;
        public float GetY() => Y;
    }

    public interface IViewParent
    {
    }

    // Reports a tap (down then up) and a scroll (moves while down) to its listener.
    public class GestureDetector : Java.Lang.Object
    {
        private readonly IOnGestureListener iListener;
        private MotionEvent iDown;
        private MotionEvent iLast;

        public GestureDetector(Context context, IOnGestureListener listener) { iListener = listener; }

        public interface IOnGestureListener
        {
            bool OnDown(MotionEvent e);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
            void OnLongPress(MotionEvent e);
            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
            void OnShowPress(MotionEvent e);
            bool OnSingleTapUp(MotionEvent e);
        }

        public bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    iDown = iLast = e;
                    return iListener.OnDown(e);
                // Every move is reported as a scroll here, with no touch-slop threshold as on
                // Android, and fling, long press and show press never reach the listener.
                case MotionEventActions.Move when iDown != null:
                    var handled = iListener.OnScroll(iDown, e, iLast.GetX() - e.GetX(), iLast.GetY() - e.GetY());
                    iLast = e;
                    return handled;
                case MotionEventActions.Up when iDown != null:
                    // Only a down and up with no move between them counts as a tap; Android still
                    // counts small moves within the touch slop as one.
                    var tap = iLast == iDown && iListener.OnSingleTapUp(e);
                    iDown = null;
                    return tap;
            }
            return false;
        }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        IMenuItem SetChecked(bool @checked);
    }

    public interface IMenu
    {
        IMenuItem GetItem(int index);
        IMenuItem FindItem(int id);
    }

    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper(Context @base, int themeResId) : base(@base) { ThemeResId = themeResId; }
        internal int ThemeResId { get; }
    }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;
        private static int sNextId = 0x00FF0000;
        private IOnClickListener iClickListener;
        private IOnLongClickListener iLongClickListener;
        private IOnDragListener iDragListener;

        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { Attributes = attrs; }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }

        public interface IOnClickListener { void OnClick(View v); }
        public interface IOnLongClickListener { bool OnLongClick(View v); }
        public interface IOnDragListener { bool OnDrag(View v, DragEvent e); }
        public interface IOnFocusChangeListener { void OnFocusChange(View v, bool hasFocus); }

        public class DragShadowBuilder : Java.Lang.Object
        {
            public DragShadowBuilder(View view) { View = view; }
            public View View { get; }
        }

        public event EventHandler Click;

        public Context Context { get; }
        internal IAttributeSet Attributes { get; }
        public int Id { get; set; } = NoId;
        public virtual ViewStates Visibility { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public bool Clickable { get; set; }
        public bool Focusable { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public IViewParent Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Resources Resources => Context.Resources;
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        public int Left { get; internal set; }
        public int Top { get; internal set; }
        public int ScrollX { get; internal set; }
        public int ScrollY { get; internal set; }
        public float Rotation { get; set; }
        public bool Activated { get; set; }
        public virtual bool Pressed { get; set; }
        public int Bottom => Top + Height;
        /// <summary>
        /// Here Right equals Width, whereas Android's Right is Left plus Width.
        /// </summary>
        public int Right => Width;
        public Drawable Background { get; set; }
        public bool IsAttachedToWindow { get; internal set; }
        /// <summary>
        /// A new IBinder each call while attached, so two calls never give the same object; Android
        /// returns the window's one token.
        /// </summary>
        public IBinder WindowToken => IsAttachedToWindow ? new IBinder() : null;

        public View RootView
        {
            get
            {
                View view = this;
                while (view.Parent is View parent) view = parent;
                return view;
            }
        }

        public static int GenerateViewId() => ++sNextId;

        public View FindViewById(int id) => FindViewTraversal(id);
        public T FindViewById<T>(int id) where T : View => FindViewTraversal(id) as T;

        internal virtual View FindViewTraversal(int aId) => Id == aId ? this : null;

        public void SetOnClickListener(IOnClickListener l) { iClickListener = l; Clickable = true; }
        public void SetOnLongClickListener(IOnLongClickListener l) => iLongClickListener = l;
        public void SetOnDragListener(IOnDragListener l) => iDragListener = l;

        public bool PerformClick()
        {
            // A disabled view takes no click here and gives false; Android's PerformClick still
            // calls the click listener of a disabled view.
            if (!Enabled) return false;
            var handled = OnClickInternal();
            if (iClickListener == null && Click == null) return handled;
            iClickListener?.OnClick(this);
            Click?.Invoke(this, EventArgs.Empty);
            return true;
        }

        // A view's own response to a click (a compound button toggles); true when it took the click.
        internal virtual bool OnClickInternal() => false;

        internal bool DispatchDrag(DragEvent aEvent) => iDragListener?.OnDrag(this, aEvent) ?? false;

        // The drag and drop under way (its drop, carrying the local state), from StartDragAndDrop until the finger lifts.
        private static DragEvent sDrop;

        public bool StartDragAndDrop(ClipData data, DragShadowBuilder shadowBuilder, Java.Lang.Object myLocalState, int flags)
        {
            // Only the drop is kept: no Started or Location events go out, whereas Android first
            // sends Started to each view of the window with a drag listener.
            if (IsAttachedToWindow) sDrop = new DragEvent(DragAction.Drop, myLocalState, 0, 0);
            return IsAttachedToWindow;
        }

        // The finger of the drag lifted over the target: as Android does, the drop goes to the drag listener of the view there
        // (the target or the nearest view holding it that has one), then the end to each view of the window with a listener.
        // What the drop's listener answered; false with no drag under way.
        internal static bool Drop(View target)
        {
            var drop = sDrop;
            sDrop = null;
            if (drop == null) return false;
            var listening = InWindow(target.RootView).Where(v => v.iDragListener != null).ToList();
            var view = target;
            while (view != null && view.iDragListener == null) view = view.Parent as View;
            var taken = view != null && view.DispatchDrag(drop);
            foreach (var v in listening) v.DispatchDrag(new DragEvent(DragAction.Ended, drop.LocalState, 0, 0));
            return taken;
        }

        private static IEnumerable<View> InWindow(View aView) => aView is ViewGroup g ? g.Children.SelectMany(InWindow).Prepend(aView) : new[] { aView };

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom;
        }

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        public void SetBackgroundResource(int resid) => Background = Context.GetDrawable(resid);
        /// <summary>
        /// These do nothing in this stub, so no render effect, layout pass or focus change takes
        /// place as it would on Android.
        /// </summary>
        public void SetRenderEffect(RenderEffect renderEffect) { }
        public void SetScrollContainer(bool isScrollContainer) { }
        public void RequestLayout() { }
        public void SetWillNotDraw(bool willNotDraw) { }
        public virtual void ClearFocus() { }

        // What a view keeps while its fragment's view is made again (Android saves it by the view's id); most keep nothing.
        internal virtual object SaveState() => null;
        internal virtual void RestoreState(object aState) { }

        internal virtual void DispatchAttachedToWindow()
        {
            IsAttachedToWindow = true;
            OnAttachedToWindow();
        }

        internal virtual void DispatchDetachedFromWindow()
        {
            IsAttachedToWindow = false;
            OnDetachedFromWindow();
        }

        protected virtual void OnAttachedToWindow() { }
        protected virtual void OnDetachedFromWindow() { }
        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }
        public virtual bool OnTouchEvent(MotionEvent e) => false;
    }

    public class ViewGroup : View, IViewParent
    {
        private readonly List<View> iChildren = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }


        public int ChildCount => iChildren.Count;
        public View GetChildAt(int index) => index >= 0 && index < iChildren.Count ? iChildren[index] : null;
        internal IReadOnlyList<View> Children => iChildren;

        public void SetClipToPadding(bool clipToPadding) { }

        public virtual void AddView(View child) => AddView(child, -1);
        public void AddView(View child, ViewGroup.LayoutParams @params) { child.LayoutParameters = @params; AddView(child, -1); }

        public void AddView(View child, int index)
        {
            if (child.Parent != null) throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.Parent = this;
            // As Android does, a child added without layout params gets the default ones (wrapped).
            child.LayoutParameters ??= new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            if (index < 0 || index > iChildren.Count) iChildren.Add(child); else iChildren.Insert(index, child);
            if (IsAttachedToWindow) child.DispatchAttachedToWindow();
        }

        public virtual void RemoveView(View view)
        {
            if (!iChildren.Remove(view)) return;
            view.Parent = null;
            if (view.IsAttachedToWindow) view.DispatchDetachedFromWindow();
        }

        public void RemoveAllViews()
        {
            foreach (var child in iChildren.ToList()) RemoveView(child);
        }

        internal override View FindViewTraversal(int aId)
        {
            if (Id == aId) return this;
            foreach (var child in iChildren)
            {
                var found = child.FindViewTraversal(aId);
                if (found != null) return found;
            }
            return null;
        }

        internal override void DispatchAttachedToWindow()
        {
            base.DispatchAttachedToWindow();
            foreach (var child in iChildren.ToList()) child.DispatchAttachedToWindow();
        }

        internal override void DispatchDetachedFromWindow()
        {
            foreach (var child in iChildren.ToList()) child.DispatchDetachedFromWindow();
            base.DispatchDetachedFromWindow();
        }
    }

    public sealed class IBinder : Java.Lang.Object
    {
    }

    // Builds views from layout XML: each element becomes the view class it names, given its id, text and hint;
    // a <fragment> element is added to the activity's fragment manager in a frame with the element's id.
    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly XNamespace kAndroid = "http://schemas.android.com/apk/res/android";

        private AndroidX.Fragment.App.FragmentManager iFragments;

        private LayoutInflater(Context aContext) { Context = aContext; }

        public Context Context { get; }

        public static LayoutInflater FromContext(Context context)
            => new LayoutInflater(context) { iFragments = (context as AndroidX.Fragment.App.FragmentActivity)?.SupportFragmentManager };

        internal LayoutInflater With(AndroidX.Fragment.App.FragmentManager aFragments) => new LayoutInflater(Context) { iFragments = aFragments };

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var result = Create(ResourceTable.Layout(resource));
            // Given a root, the view gets layout params from it (the layouts here name no size: the width of the root, wrapped height).
            if (root != null) result.LayoutParameters ??= new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            if (!attachToRoot || root == null) return result;
            root.AddView(result);
            return root;
        }

        private View Create(XElement aElement)
        {
            var name = aElement.Name.LocalName;
            var attrs = new AttributeSet(aElement);
            if (name == "fragment")
            {
                var frame = new Android.Widget.FrameLayout(Context, attrs) { Id = IdOf(attrs) };
                iFragments?.AddFromLayout(JavaTypes.Find(attrs.Get("name")), frame);
                return frame;
            }
            var type = JavaTypes.Find(name) ?? throw new InvalidOperationException("Binary XML file: Error inflating class " + name);
            // The View constructors only store attrs, so of the element's attributes just id, text
            // and hint take effect here; on Android the views also apply padding, visibility,
            // background and the like from them.
            var view = (View)Activator.CreateInstance(type, Context, (IAttributeSet)attrs);
            view.Id = IdOf(attrs);
            if (view is Android.Widget.TextView text)
            {
                var value = attrs.Get("text");
                if (value != null) text.Text = ResourceTable.Resolve(value) ?? value;
                var hint = attrs.Get("hint");
                if (hint != null) text.Hint = ResourceTable.Resolve(hint) ?? hint;
            }
            if (view is ViewGroup group)
            {
                foreach (var child in aElement.Elements()) group.AddView(Create(child));
            }
            return view;
        }

        private static int IdOf(AttributeSet aAttrs)
        {
            var id = aAttrs.Get("id");
            return id == null ? View.NoId : ResourceTable.GetId(Ref(id), "id");
        }

        private static string Ref(string aValue) => aValue.Substring(aValue.IndexOf('/') + 1);

        private sealed class AttributeSet : Java.Lang.Object, IAttributeSet
        {
            private readonly XElement iElement;
            public AttributeSet(XElement aElement) { iElement = aElement; }
            public string Get(string aName) => (string)iElement.Attribute(kAndroid + aName) ?? (string)iElement.Attribute(aName);
            public string GetAttributeValue(string namespaceURI, string name) => (string)iElement.Attribute(XName.Get(name, namespaceURI ?? string.Empty));
        }
    }

    // Finds the .NET type a layout element names: by [Register] name, full name, or case-insensitive Java package name.
    internal static class JavaTypes
    {
        private static readonly Dictionary<string, Type> sCache = new Dictionary<string, Type>();
        private static readonly string[] kPrefixes = { "Android.Widget.", "Android.Views.", "Android.Webkit." };

        public static Type Find(string aName)
        {
            lock (sCache)
            {
                if (sCache.TryGetValue(aName, out var cached)) return cached;
                var dotted = aName.StartsWith("com.google.") ? "Google." + aName.Substring(11) : aName;
                var names = aName.Contains('.') ? new[] { dotted } : kPrefixes.Select(p => p + aName).ToArray();
                var types = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a =>
                {
                    try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
                }).ToList();
                var found = types.FirstOrDefault(t => ((Android.Runtime.RegisterAttribute)Attribute.GetCustomAttribute(t, typeof(Android.Runtime.RegisterAttribute), false))?.Name == aName)
                    ?? types.FirstOrDefault(t => names.Contains(t.FullName))
                    ?? types.FirstOrDefault(t => names.Any(n => string.Equals(n, t.FullName, StringComparison.OrdinalIgnoreCase)));
                sCache[aName] = found;
                return found;
            }
        }
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0
    }

    public enum ImeAction
    {
        Done = 6
    }

    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>
        /// Nothing is hidden: the result only tells whether a token was given, where Android hides
        /// that window's soft keyboard.
        /// </summary>
        public bool HideSoftInputFromWindow(Android.Views.IBinder windowToken, HideSoftInputFlags flags) => windowToken != null;
    }
}


namespace Android.Util
{
    public interface IAttributeSet
    {
        string GetAttributeValue(string namespaceURI, string name);
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// Fixed at 1080 pixels wide and a density of 2.75 in this stub; Android reports the
        /// device's own display.
        /// </summary>
        public int WidthPixels { get; set; } = 1080;
        public float Density { get; set; } = 2.75f;
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
            => unit == ComplexUnitType.Dip || unit == ComplexUnitType.Sp ? value * metrics.Density : value;
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2
    }
}

namespace Java.Lang
{
    public class IllegalStateException : System.Exception
    {
        public IllegalStateException(string message) : base(message) { }
    }
}
