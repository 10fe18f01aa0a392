// The user's side of the started app: the views shown (the activity's content and its open dialogs), found by id or
// text the way the driver finds them, and taps, long presses, typing, the keyboard's action, tabs and back on the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using bravarex.Core;
using Google.Android.Material.BottomNavigation;
using Google.Android.Material.Navigation;
using Redux;
using Xunit;

namespace Tests.App005
{
    public sealed partial class AppFixture
    {
        private static Activity sActivity;

        private sealed class Resumed : Java.Lang.Object, Application.IActivityLifecycleCallbacks
        {
            public void OnActivityResumed(Activity activity) => sActivity = activity;
        }

        public Activity Activity => sActivity;

        private static IEnumerable<Fragment> Fragments(FragmentManager aManager)
        {
            if (aManager == null) yield break;
            foreach (var fragment in (IList<Fragment>)typeof(FragmentManager).GetProperty("Fragments", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(aManager))
            {
                yield return fragment;
                foreach (var child in Fragments((FragmentManager)typeof(Fragment).GetField("iChildren", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fragment))) yield return child;
            }
        }

        private static IEnumerable<View> Roots()
        {
            yield return (View)typeof(Activity).GetProperty("ContentRoot", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sActivity);
            if (sActivity is not FragmentActivity activity) yield break;
            foreach (var fragment in Fragments(activity.SupportFragmentManager))
            {
                if (fragment is DialogFragment dialog && dialog.Dialog != null && dialog.Dialog.IsShowing && dialog.View != null) yield return (dialog.View.Parent as View) ?? dialog.View;
            }
            // Alert dialogs show over the dialog fragments.
            foreach (var alert in ((List<AlertDialog>)typeof(AlertDialog).GetField("Showing", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).ToList())
            {
                yield return (View)typeof(AlertDialog).GetProperty("Content", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(alert);
            }
        }

        private static IEnumerable<View> Visible(View aView)
        {
            if (aView == null || aView.Visibility != ViewStates.Visible) yield break;
            yield return aView;
            if (aView is ViewGroup group)
            {
                for (var i = 0; i < group.ChildCount; i++)
                {
                    foreach (var child in Visible(group.GetChildAt(i))) yield return child;
                }
            }
        }

        private static string IdName(int aId) => typeof(bravarex.Resource.Id).GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetValue(null) == aId)?.Name;

        /// <summary>The visible views, in the activity and then in the open dialogs.</summary>
        public List<View> Views() => OnMain(() => sActivity == null ? new List<View>() : Roots().SelectMany(Visible).ToList());

        /// <summary>The n-th visible view that "#id[:n]" or "text[:n]" (its text, or an empty field's hint) selects, or null.</summary>
        public View Find(string aSelector) => OnMain(() => FindNow(aSelector));

        private View FindNow(string aSelector)
        {
            var n = 0;
            var colon = aSelector.LastIndexOf(':');
            if (colon > 0 && int.TryParse(aSelector.Substring(colon + 1), out var index)) (n, aSelector) = (index, aSelector.Substring(0, colon));
            var views = sActivity == null ? new List<View>() : Roots().SelectMany(Visible).ToList();
            var match = aSelector.StartsWith("#") ? views.Where(v => IdName(v.Id) == aSelector.Substring(1)) : views.Where(v => v is TextView t && (t.Text == aSelector || t.Hint == aSelector));
            return match.Skip(n).FirstOrDefault();
        }

        /// <summary>The texts shown, in order.</summary>
        public string[] Texts() => OnMain(() => sActivity == null ? new string[0] : Roots().SelectMany(Visible).OfType<TextView>().Select(t => t.Text).Where(t => !string.IsNullOrWhiteSpace(t)).ToArray());

        /// <summary>Waits until the selected view is shown and returns it.</summary>
        public View Shown(string aSelector, int aSeconds = 10)
        {
            View view = null;
            WaitFor(() => (view = FindNow(aSelector)) != null, aSeconds);
            return view;
        }

        public void Gone(string aSelector, int aSeconds = 10) => WaitFor(() => FindNow(aSelector) == null, aSeconds);

        /// <summary>Runs work on the main thread once the app has done navigating: it drops a navigation asked for while another runs.</summary>
        private T WhenIdle<T>(Func<T> aWork)
        {
            var router = IoC.Resolve<IBravarexRouter>();
            var result = default(T);
            WaitFor(() =>
            {
                if (router.IsNavigating) return false;
                result = aWork();
                return true;
            });
            return result;
        }

        /// <summary>Taps the selected view once it is shown and the app has done navigating: the first view from it up to the root that takes a click.
        /// The view is found again at the tap, as a list may have laid its rows out afresh meanwhile.</summary>
        public void Tap(string aSelector)
        {
            var view = Shown(aSelector);
            Assert.True(WhenIdle(() =>
            {
                for (var v = FindNow(aSelector) ?? view; v != null; v = v.Parent as View)
                {
                    if (v.PerformClick()) return true;
                }
                return false;
            }), "nothing clickable at " + aSelector);
        }

        public void LongTap(string aSelector)
        {
            var view = Shown(aSelector);
            Assert.True(WhenIdle(() =>
            {
                for (var v = view; v != null; v = v.Parent as View)
                {
                    if (typeof(View).GetField("iLongClickListener", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(v) is View.IOnLongClickListener listener) return listener.OnLongClick(v) || true;
                }
                return false;
            }), "nothing long-clickable at " + aSelector);
        }

        /// <summary>Drags the list row that holds the selected view by n rows (up when negative) and drops it.</summary>
        public void Drag(string aSelector, int aRows)
        {
            var view = Shown(aSelector);
            Assert.True(OnMain(() =>
            {
                var recycler = (AndroidX.RecyclerView.Widget.RecyclerView)null;
                for (var v = view; v != null && recycler == null; v = v.Parent as View) recycler = v as AndroidX.RecyclerView.Widget.RecyclerView;
                var helper = recycler == null ? null : typeof(AndroidX.RecyclerView.Widget.RecyclerView).GetProperty("TouchHelper", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(recycler);
                return helper != null && (bool)helper.GetType().GetMethod("Drag", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(helper, new object[] { recycler.FindContainingViewHolder(view), aRows });
            }), "nothing draggable at " + aSelector);
        }

        public void Type(string aSelector, string aText)
        {
            var view = (TextView)Shown(aSelector);
            OnMain(() => view.Text = aText);
        }

        /// <summary>The keyboard's Done on a text field.</summary>
        public void Enter(string aSelector)
        {
            var view = (TextView)Shown(aSelector);
            OnMain(() => typeof(TextView).GetMethod("OnEditorAction", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, new object[] { Android.Views.InputMethods.ImeAction.Done }));
        }

        /// <summary>Back as Android delivers it: to the top open dialog's window first (its key listener, else it cancels), then to the activity.</summary>
        public void Back() => WhenIdle(() =>
        {
            var dialog = sActivity is FragmentActivity activity ? Fragments(activity.SupportFragmentManager).OfType<DialogFragment>().Select(d => d.Dialog).LastOrDefault(d => d != null && d.IsShowing) : null;
            if (dialog == null)
            {
                sActivity.OnBackPressed();
                return true;
            }
            var dispatch = typeof(Dialog).GetMethod("DispatchKey", BindingFlags.NonPublic | BindingFlags.Instance);
            dispatch.Invoke(dialog, new object[] { new KeyEvent(KeyEventActions.Down, Keycode.Back) });
            if (!(bool)dispatch.Invoke(dialog, new object[] { new KeyEvent(KeyEventActions.Up, Keycode.Back) })) dialog.Cancel();
            return true;
        });

        /// <summary>A tap, or with no selector a back press.</summary>
        public void Go(string aSelector = null)
        {
            if (aSelector == null) Back(); else Tap(aSelector);
        }

        /// <summary>
        /// Waits until the app's store has had no action for a moment: work in the background (a sign-in that ends) starts
        /// navigations of its own, which a tap's navigation would meet.
        /// </summary>
        public void Settle()
        {
            var quiet = System.Diagnostics.Stopwatch.StartNew();
            using (IoC.Resolve<IStore<AppState>>().WhenActionDispatched.Subscribe(_ => { lock (quiet) quiet.Restart(); }))
            {
                Eventually(() => { lock (quiet) return quiet.Elapsed > TimeSpan.FromMilliseconds(300); });
            }
        }

        public int Dialogs() => Views().Count(v => v.Id == bravarex.Resource.Id.fragmentContentsLayout);

        /// <summary>The known state a test starts from: each open dialog closed with Back, then the tab chosen.</summary>
        public void Home(string aTab)
        {
            for (var open = Dialogs(); open > 0; open = Dialogs())
            {
                Back();
                Eventually(() => Dialogs() < open);
            }
            Tab(aTab);
        }

        /// <summary>The account's sign-in page (a web view's form) filled in and sent.</summary>
        public void SignInForm(string aEmail, string aPassword)
        {
            Type("email", aEmail);
            Type("password", aPassword);
            Go("Sign In");
        }

        public bool SignedIn(string aEmail) => (Find("#PeldevioAccountText") as TextView)?.Text.EndsWith(aEmail) == true;

        /// <summary>A service's login form filled in and sent.</summary>
        public void SignInToService(string aUsername, string aPassword)
        {
            Type("#sourceUsernameEntry", aUsername);
            Type("#sourcePasswordEntry", aPassword);
            Go("#signInButton");
        }

        /// <summary>A source's row on the Browse tab's list of sources, the tab picked twice to get there if it isn't shown.</summary>
        public View SourceRow(string aSource)
        {
            View Find() => (View)Views().FirstOrDefault(v => v.Id == bravarex.Resource.Id.browse_item_title && ((TextView)v).Text == aSource)?.Parent;
            if (Find() == null)
            {
                Settle();
                Tab("Browse");
                Tab("Browse");
                Eventually(() => Find() != null);
            }
            return Find();
        }

        /// <summary>The subtitle of a source's row: its user, or that it requires a login.</summary>
        public string Subtitle(string aSource)
        {
            var row = SourceRow(aSource);
            return OnMain(() => row.FindViewById<TextView>(bravarex.Resource.Id.browse_item_subtitle).Text);
        }

        /// <summary>Whether a source's row asks for a login, once the service has settled on that or on the user (the row
        /// says "Logging in" and the like meanwhile, a sign-out may still be under way).</summary>
        public bool RequiresLogin(string aSource, string aUser)
        {
            Eventually(() => Subtitle(aSource) == "Requires login" || Subtitle(aSource) == aUser);
            return Subtitle(aSource) == "Requires login";
        }

        /// <summary>Opens a room's actions from its card on the Rooms tab.</summary>
        public void RoomActions(string aRoom)
        {
            var names = Views().Where(v => v.Id == bravarex.Resource.Id.CellRoom_RoomName).Cast<TextView>().Select(t => t.Text).ToList();
            Tap("#CellRoom_ShowActionsButton:" + names.FindIndex(n => n.StartsWith(aRoom)));
        }

        /// <summary>The logout button on a source's row, once the row shows the user: the row then asks for a login.</summary>
        public void SignOutOf(string aSource, string aUser)
        {
            Eventually(() => Subtitle(aSource) == aUser);
            var row = SourceRow(aSource);
            OnMain(() => row.FindViewById(bravarex.Resource.Id.browse_item_logout).PerformClick());
            Eventually(() => Subtitle(aSource) == "Requires login");
        }

        /// <summary>The account signed out on the More tab.</summary>
        public void SignOutOfTheAccount(string aEmail)
        {
            Home("More");
            Tap("#PeldevioAccountButton");
            Tap("#settings_logout_button");
            Eventually(() => !SignedIn(aEmail));
        }

        public void Tab(string aName)
        {
            var bar = (BottomNavigationView)Shown("#navigation");
            Assert.True(WhenIdle(() =>
            {
                var item = bar.Menu.FindItem(bravarex.Navigation.TabHelpers.TabIndexToResourceIdLookup[bravarex.Navigation.TabHelpers.TabKeyToIndexLookup[aName]]);
                return (bool)typeof(NavigationBarView).GetMethod("Select", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bar, new object[] { item });
            }), "tab " + aName + " refused");
        }

        /// <summary>The toolbar's title.</summary>
        public string Title() => OnMain(() => ((TextView)FindNow("#tvTitle")).Text);
    }
}
