// Stand-in of Android.Content (+Res, +PM) and Android.Net: contexts, intents, resources and the activity start.
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Graphics.Drawables;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";

        public virtual Res.Resources Resources => Res.Resources.System;
        public virtual string PackageName => "uk.co.peldevio.bravarex";
        public virtual Context ApplicationContext => Application.Context;
        public virtual PM.PackageManager PackageManager { get; } = new PM.PackageManager();
        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();

        public string GetString(int resId) => Resources.GetString(resId);
        public string GetString(int resId, params Java.Lang.Object[] formatArgs) => string.Format(Resources.GetString(resId), formatArgs);
        public Drawable GetDrawable(int id) => Resources.GetDrawable(id, null);
        public Res.ColorStateList GetColorStateList(int id) => Resources.GetColorStateList(id, null);

        /// <summary>
        /// Only the input-method service exists here, and any other name gives null. Android
        /// returns its other system services, such as the window manager.
        /// </summary>
        public virtual object GetSystemService(string name)
            => name == InputMethodService ? new Android.Views.InputMethods.InputMethodManager() : null;

        // Starts the activity the intent names on the main-thread queue; an intent for anything outside the app is dropped.
        public virtual void StartActivity(Intent intent) => ActivityThread.Start(this, intent);
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper(Context @base) { BaseContext = @base; }
        public Context BaseContext { get; internal set; }
        /// <summary>
        /// Only Resources forwards to the base context; other members use Context's defaults.
        /// Android's ContextWrapper forwards every call.
        /// </summary>
        public override Res.Resources Resources => BaseContext?.Resources ?? base.Resources;
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionCreateDocument = "android.intent.action.CREATE_DOCUMENT";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { Component = type; }

        public string Action { get; }
        public Android.Net.Uri Data { get; set; }
        public Type Component { get; }
        public ActivityFlags Flags { get; private set; }
        public string Type { get; private set; }

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        /// <summary>
        /// The category here, and the extra in PutExtra, are dropped. Android keeps both on the
        /// intent.
        /// </summary>
        public Intent AddCategory(string category) => this;
        public Intent SetType(string type) { Type = type; return this; }
        public Intent PutExtra(string name, string value) => this;
    }

    public class ClipData : Java.Lang.Object
    {
    }

    public class ContentResolver : Java.Lang.Object
    {
        // Opens the document the uri names as a file on this machine.
        public Android.OS.ParcelFileDescriptor OpenFileDescriptor(Android.Net.Uri uri, string mode)
            => new Android.OS.ParcelFileDescriptor(new FileStream(uri.ToString(), mode.Contains('w') ? FileMode.Create : FileMode.Open));
    }
}

namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        // No other app is installed on the stand-in device.
        public Intent GetLaunchIntentForPackage(string packageName) => null;

        /// <summary>
        /// Throws for every name, the app's own included. Android returns the package info of an
        /// installed package.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => throw new NameNotFoundException(packageName);

        public sealed class NameNotFoundException : Exception
        {
            public NameNotFoundException(string aName) : base(aName) { }
        }
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1
    }

    public class PackageInfo : Java.Lang.Object
    {
        public IList<ActivityInfo> Activities { get; } = new List<ActivityInfo>();
    }

    public class ActivityInfo : Java.Lang.Object
    {
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
    }

    public class Resources : Java.Lang.Object
    {
        public sealed class NotFoundException : Exception
        {
            public NotFoundException(string aMessage) : base(aMessage) { }
        }

        public sealed class Theme : Java.Lang.Object
        {
        }

        public static Resources System { get; } = new Resources();

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
        public Configuration Configuration { get; } = new Configuration();

        /// <summary>
        /// defPackage is ignored.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage) => ResourceTable.GetId(name, defType);
        public string GetString(int id) => ResourceTable.GetValue(id);
        public int GetInteger(int id) => int.Parse(ResourceTable.GetValue(id));
        public float GetDimension(int id) => ResourceTable.Dimension(ResourceTable.GetValue(id)) * DisplayMetrics.Density;
        public int GetColor(int id, Theme theme) => ResourceTable.Colour(ResourceTable.Resolve(ResourceTable.GetValue(id)));
        public ColorStateList GetColorStateList(int id, Theme theme) => ColorStateList.ValueOf(new Android.Graphics.Color(GetColor(id, theme)));
        public Drawable GetDrawable(int id, Theme theme) => new Drawable { ResourceName = ResourceTable.GetName(id).Name };
    }

    public class ColorStateList : Java.Lang.Object
    {
        private ColorStateList(int aColour) { DefaultColor = aColour; }
        public int DefaultColor { get; }
        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(color.ToArgb());
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string iUri;
        private Uri(string aUri) { iUri = aUri; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => iUri;
    }
}
