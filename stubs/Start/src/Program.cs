// The start of the app on a stand-in of its Android host: the host's part and no more. It sets the simulated house and the
// stand-in servers going, starts the launcher activity on the main-thread queue the way Android does, and once the screen
// has settled prints what the user sees and exits.
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Google.Android.Material.BottomNavigation;
using Servers;
using Xamarin.Android.Net;

namespace Start
{
    public static class Program
    {
        private static Activity sActivity;

        private static void Main()
        {
            Launch("bravarex-start");
            var clock = Stopwatch.StartNew();
            var last = (string)null;
            var settled = TimeSpan.Zero;
            using var timer = new System.Threading.Timer(_ => new Handler(Looper.MainLooper).Post(() =>
            {
                var screen = Screen();
                if (screen != last) (last, settled) = (screen, clock.Elapsed);
                if (clock.Elapsed - settled < TimeSpan.FromSeconds(3) && clock.Elapsed < TimeSpan.FromSeconds(30)) return;
                Console.WriteLine(screen);
                Looper.MainLooper.Quit();
            }), null, 500, 500);
            Looper.Loop();
            System.Environment.Exit(0);
        }

        /// <summary>The host's part, shared with the tests: the house, servers and host set going and the launcher queued on this thread's main looper.</summary>
        public static void Launch(string aInstall)
        {
            // The app's private storage: a fresh install each run.
            var data = Path.Combine(Path.GetTempPath(), aInstall);
            if (Directory.Exists(data)) Directory.Delete(data, true);
            System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            Essentials.Install();
            Zeroconf.ZeroconfResolver.LoopbackOnly = true;
            var servers = new StandInServer[] { new AccountServer(), new CloudPlaylistServer(), new TicketServer(), new ProductRegistrationServer(),
                new TuneInServer(), new TidalServer(), new QobuzServer(), new AirableServer(), new CalmRadioServer(), new NewsfeedServer(), new UpdateFeedServer(), new ArtworkServer() };
            AndroidClientHandler.Network = () => new LoopbackRedirectHandler(servers);
            Devices.Cloud.Handler = () => new LoopbackRedirectHandler(servers);
            ohAutoUpdate.AutoUpdate.Handler = Linn.Ticketing.TicketEndpoint.Handler = new AndroidClientHandler();

            Looper.PrepareMainLooper();
            var application = (Application)Application.Context;
            application.RegisterActivityLifecycleCallbacks(new Resumed());
            application.StartActivity(new Intent(application, typeof(bravarex.SplashScreen)));
        }

        // What the user sees: the activity on top, the texts shown in the page and the selected tab.
        private static string Screen()
        {
            if (sActivity == null) return "(no activity)";
            var lines = new List<string> { "Screen: " + sActivity.GetType().Name };
            var tabs = sActivity.FindViewById<BottomNavigationView>(bravarex.Resource.Id.navigation);
            if (tabs != null && bravarex.Navigation.TabHelpers.TabResourceIdToIndexLookup.TryGetValue(tabs.SelectedItemId, out var tab))
            {
                lines.Add("Selected tab: " + bravarex.Navigation.TabHelpers.TabIndexToKeyLookup[tab]);
            }
            var root = (sActivity.FindViewById(bravarex.Resource.Id.nav_host) ?? tabs)?.RootView;
            Texts(root, lines);
            return string.Join(System.Environment.NewLine, lines);
        }

        private static void Texts(View aView, List<string> aLines)
        {
            if (aView == null || aView.Visibility != ViewStates.Visible) return;
            if (aView is TextView text && !string.IsNullOrWhiteSpace(text.Text)) aLines.Add("  " + IdName(aView.Id) + text.Text);
            if (aView is ViewGroup group)
            {
                for (var i = 0; i < group.ChildCount; i++) Texts(group.GetChildAt(i), aLines);
            }
        }

        private static string IdName(int aId)
            => typeof(bravarex.Resource.Id).GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetValue(null) == aId) is { } id ? id.Name + ": " : "";

        private sealed class Resumed : Java.Lang.Object, Application.IActivityLifecycleCallbacks
        {
            public void OnActivityResumed(Activity activity) => sActivity = activity;
        }
    }
}
