// Stand-in of Android.App: the application context, activities (started and taken through their lifecycle on the main-thread queue) and dialogs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public class Application : ContextWrapper
    {
        public Application() : base(null) { }

        public static Context Context { get; } = new Application();

        public override Context ApplicationContext => this;

        // The application's activities, as the system takes them through their lifecycle (only the resume is reported).
        public interface IActivityLifecycleCallbacks
        {
            void OnActivityResumed(Activity activity);
        }

        internal static readonly List<IActivityLifecycleCallbacks> Callbacks = new List<IActivityLifecycleCallbacks>();

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => Callbacks.Add(callback);
    }

    public class Activity : ContextThemeWrapper
    {
        private readonly FrameLayout iContent;

        public Activity() : base(Application.Context, 0)
        {
            iContent = new FrameLayout(this);
        }

        public Intent Intent { get; internal set; }
        public bool IsFinishing { get; private set; }
        private bool iStopped;
        public LayoutInflater LayoutInflater => LayoutInflater.FromContext(this);
        internal View ContentRoot => iContent;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnAttachedToWindow() { }
        public virtual void OnDetachedFromWindow() { }
        public virtual void OnBackPressed() => Finish();
        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => false;

        public void SetContentView(int layoutResID)
        {
            iContent.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, iContent, true);
        }

        public View FindViewById(int id) => iContent.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => iContent.FindViewById(id) as T;

        public void Finish() => ActivityThread.Finish(this);

        // The app goes to the background: its activities stop and stay as they are.
        public bool MoveTaskToBack(bool nonRoot)
        {
            PerformPause();
            PerformStop();
            return true;
        }

        internal virtual void PerformCreate(Bundle aState) => OnCreate(aState);
        internal virtual void PerformStart()
        {
            iStopped = false;
            OnStart();
        }
        internal virtual void PerformResume() => OnResume();
        internal virtual void PerformPause() => OnPause();
        internal virtual void PerformStop()
        {
            iStopped = true;
            OnStop();
        }
        internal virtual void PerformDestroy() => OnDestroy();

        internal void PerformFinish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            if (!iStopped)
            {
                PerformPause();
                PerformStop();
            }
            iContent.DispatchDetachedFromWindow();
            OnDetachedFromWindow();
            PerformDestroy();
        }
    }

    // Starts activities the way the system does: create, start, resume, attach to the window, and finish a NoHistory one left behind.
    internal static class ActivityThread
    {
        private static readonly List<Activity> sActivities = new List<Activity>();

        public static void Start(Context aFrom, Intent aIntent)
        {
            // An intent with no component, or one naming a type that is not an activity, is
            // dropped silently here. Android throws ActivityNotFoundException when nothing can
            // handle the intent.
            if (aIntent?.Component == null || !typeof(Activity).IsAssignableFrom(aIntent.Component)) return;
            MainThread.Post(() => Launch(aIntent));
        }

        public static void Finish(Activity aActivity) => MainThread.Post(() =>
        {
            sActivities.Remove(aActivity);
            aActivity.PerformFinish();
        });


        private static void Launch(Intent aIntent)
        {
            var previous = sActivities.LastOrDefault();
            var activity = (Activity)Activator.CreateInstance(aIntent.Component);
            activity.Intent = aIntent;
            sActivities.Add(activity);
            previous?.PerformPause();
            // The saved state is always null and OnSaveInstanceState is never called in this stub.
            // Android may save state when an activity stops and hand it back when the activity is
            // re-created.
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformResume();
            Application.Callbacks.ForEach(c => c.OnActivityResumed(activity));
            activity.ContentRoot.DispatchAttachedToWindow();
            activity.OnAttachedToWindow();
            if (previous == null) return;
            previous.PerformStop();
            if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true) Finish(previous);
        }
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private IDialogInterfaceOnKeyListener iKeyListener;

        public Dialog(Context context) { Context = context; }

        public Context Context { get; }
        public bool IsShowing { get; private set; }
        internal event Action Dismissed;

        public void SetOnKeyListener(IDialogInterfaceOnKeyListener onKeyListener) => iKeyListener = onKeyListener;
        public virtual void Show() => IsShowing = true;

        public void Cancel() => Dismiss();

        public void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            Dismissed?.Invoke();
        }

        internal bool DispatchKey(KeyEvent aEvent) => iKeyListener?.OnKey(this, aEvent.KeyCode, aEvent) ?? false;
    }

    // Shown, an alert dialog has its window's views: its title, its message and a button each; a tap on a button runs its
    // handler and dismisses the dialog.
    public class AlertDialog : Dialog
    {
        // The alert dialogs shown, the last on top.
        internal static readonly List<AlertDialog> Showing = new List<AlertDialog>();

        private AlertDialog(Context aContext) : base(aContext) { Dismissed += () => Showing.Remove(this); }

        public string Title { get; private set; }
        public string Message { get; private set; }
        internal readonly Dictionary<int, (string, EventHandler<DialogClickEventArgs>)> Buttons = new Dictionary<int, (string, EventHandler<DialogClickEventArgs>)>();
        internal View Content { get; private set; }

        public override void Show()
        {
            var content = new LinearLayout(Context);
            content.AddView(new TextView(Context) { Text = Title });
            content.AddView(new TextView(Context) { Text = Message });
            foreach (var (which, (text, handler)) in Buttons)
            {
                var button = new Button(Context) { Text = text };
                button.Click += (sender, e) =>
                {
                    handler?.Invoke(this, new DialogClickEventArgs(which));
                    Dismiss();
                };
                content.AddView(button);
            }
            Content = content;
            Showing.Add(this);
            base.Show();
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog iDialog;

            public Builder(Context context) { iDialog = new AlertDialog(context); }

            public Builder SetTitle(int titleId) { iDialog.Title = iDialog.Context.GetString(titleId); return this; }
            public Builder SetTitle(string title) { iDialog.Title = title; return this; }
            public Builder SetMessage(string message) { iDialog.Message = message; return this; }
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(-1, textId, handler);
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(-2, textId, handler);
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(-1, text, handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(-2, text, handler);
            /// <summary>
            /// Create hands out the builder's single dialog, so a second Create, or a setter called
            /// after it, changes the dialog already made. Android's Create builds a new dialog each
            /// time.
            /// </summary>
            public AlertDialog Create() => iDialog;

            private Builder Button(int aWhich, int aTextId, EventHandler<DialogClickEventArgs> aHandler) => Button(aWhich, iDialog.Context.GetString(aTextId), aHandler);

            private Builder Button(int aWhich, string aText, EventHandler<DialogClickEventArgs> aHandler)
            {
                iDialog.Buttons[aWhich] = (aText, aHandler);
                return this;
            }
        }
    }
}

namespace Android.Content
{
    public interface IDialogInterface
    {
        void Cancel();
        void Dismiss();
    }

    public interface IDialogInterfaceOnKeyListener
    {
        bool OnKey(IDialogInterface dialog, Android.Views.Keycode keyCode, Android.Views.KeyEvent e);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }
}
