// The More tab of the started app, through its views: the account (signed in, kept, signed out, deleted), the news,
// product registration, the auto lock preference, app and system updates, the recovery of a device in fallback (its page
// titled), a refused access token renewed at the start, and a second start, in a process of its own, still signed in.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.Views;
using Android.Widget;
using bravarex.Core;
using bravarex.Core.Settings;
using bravarex.Core.Settings.Application;
using bravarex.Core.Settings.SoftwareUpdates.ViewModels;
using bravarex.Core.Navigation;
using bravarex.Core.Presentation;
using CyreTro.Os.App;
using CyreTro.Xen;
using CyreTro.Os.JalleNex.DeviceAssociation;
using lorbeTor.Topology.Updates;
using Redux;
using Servers;
using Xunit;

namespace Tests.App005
{
    [Collection("App")]
    public class MoreViewTests
    {
        private readonly AppFixture iApp;

        public MoreViewTests(AppFixture aApp) { iApp = aApp; }

        /// <summary>
        /// Each read asks the Redux store for its current state, so a WaitFor or Eventually that
        /// polls this property sees the store's newest state on every try rather than one snapshot.
        /// </summary>
        private AppState State => iApp.IoC.Resolve<IStore<AppState>>().GetState();

        // A stand-in server the started app's requests go to.
        private static T Server<T>() where T : StandInServer
            => ((StandInServer[])typeof(LoopbackRedirectHandler).GetField("servers", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(Xamarin.Android.Net.AndroidClientHandler.Network())).OfType<T>().Single();

        // What a second start of the app on this install reads: its settings file read afresh, with the key pair read back
        // from the secure settings as Setup builds them.
        private T StartedAgain<T>(Func<BravarexSettings, T> aRead)
        {
            // The running settings are flushed first so that the file read afresh below holds what
            // the running app last set. Without the flush, a check through StartedAgain could read
            // older values.
            var running = (evtaFen.Settings)iApp.IoC.Resolve<evtaFen.ISettings>();
            running.Flush();
            // The settings take their key pair as a task because the generator that makes the key
            // pair is built on those same settings. The task stays pending until the settings, the
            // encryption provider, the secure settings and the generator exist, and is completed
            // below.
            var keyPair = new TaskCompletionSource<IKeyPair>();
            // The new settings read through the same file system object the running settings hold,
            // taken from their private iFileSystem field. They are disposed when this method
            // returns, so aRead must take what it needs and not keep the settings.
            using var settings = new BravarexSettings((IFileSystem)typeof(evtaFen.Settings).GetField("iFileSystem", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(running),
                iApp.IoC.Resolve<meldaTo.ILog>(), keyPair.Task);
            // The three Android classes are looked up by name in the assembly that holds Setup and
            // created in order: encryption on the settings, secure settings on both, then the key
            // pair generator on the secure settings.
            var host = typeof(bravarex.Setup).Assembly;
            var encryption = Activator.CreateInstance(host.GetType("bravarex.SettingsUtil.AndroidEncryptionProvider"), Android.App.Application.Context, settings);
            var secure = Activator.CreateInstance(host.GetType("bravarex.SettingsUtil.AndroidSecureSettings"), settings, encryption);
            var generator = Activator.CreateInstance(host.GetType("bravarex.SettingsUtil.AndroidKeyPairGenerator"), secure);
            // Result blocks the test thread until GetKeyPair finishes. The key pair is handed to
            // the settings before aRead runs, so values that depend on it, such as the account's
            // tokens, can be read.
            keyPair.SetResult(((Task<IKeyPair>)generator.GetType().GetMethod("GetKeyPair").Invoke(generator, null)).Result);
            return aRead(settings);
        }

        // The sign-in page's form, filled in and sent.
        private void SignInPage(string aEmail, string aPassword)
        {
            iApp.Home("More");
            iApp.Tap("#PeldevioAccountButton");
            iApp.SignInForm(aEmail, aPassword);
        }

        // The view in the same row as the shown text.
        private View InRow(string aText, int aId)
        {
            // The call waits for the text to be shown, then searches the text's parent and its
            // descendants on the main thread. It returns null if nothing there has the id.
            var text = iApp.Shown(aText);
            return iApp.OnMain(() => ((View)text.Parent).FindViewById(aId));
        }

        [Fact]
        public void AUserSignsInAddsTheLoungeIsStillSignedInWhenTheAppStartsAgainAndSignsOut()
        {
            // A wrong password goes first. This checks the error message and that no sign-in
            // happened; the right password is then typed into the same form and sent again.
            SignInPage("listener@mail.example", "not-my-password");
            iApp.Shown("The email or password is wrong.");
            Assert.False(iApp.SignedIn("listener@mail.example"));
            iApp.Type("password", "listen-2-music");
            iApp.Tap("Sign In");
            iApp.Eventually(() => iApp.SignedIn("listener@mail.example"));

            iApp.Tap("#PeldevioAccountButton");
            iApp.Tap("Add/Remove Systems");
            iApp.Shown("KDSM-0001");
            var add = InRow("KDSM-0001", bravarex.Resource.Id.settings_product_item);
            // The row is clicked on the main thread, as Android views must be.
            iApp.OnMain(() => add.PerformClick());
            iApp.Eventually(() => Server<AccountServer>().HasDevice("KDSM-0001"));
            // Both sides are awaited: the account server holding the device, then the app's own
            // association for that serial reaching the current user's state.
            iApp.WaitFor(() => State.Account.CloudAssociations.TryGetValue("KDSM-0001", out var lounge) && lounge.DeviceState == ECloudAssociationState.AssociatedToCurrentUser);
            iApp.Back();

            var account = iApp.OnMain(() => State.Account.LinnAccount);
            // The tokens read from a fresh settings read must match the ones in the running state,
            // which shows that the sign-in was written to the settings file.
            var kept = StartedAgain(s => s.Account.LinnAccount);
            Assert.Equal((account.AccessToken, account.RefreshToken), (kept.AccessToken, kept.RefreshToken));
            Assert.False(string.IsNullOrEmpty(kept.AccessToken));

            iApp.Tap("#settings_logout_button");
            iApp.Eventually(() => !iApp.SignedIn("listener@mail.example"));
            // After signing out, a fresh read finds no access token, so a new start would not be
            // signed in.
            Assert.True(string.IsNullOrEmpty(StartedAgain(s => s.Account.LinnAccount.AccessToken)));
        }

        [Fact]
        public void ASignedInUserDeletesTheAccount()
        {
            SignInPage("leaver@mail.example", "goodbye-2-all");
            iApp.Eventually(() => iApp.SignedIn("leaver@mail.example"));
            iApp.Tap("#PeldevioAccountButton");
            iApp.Tap("#settings_delete_button");
            // The delete button is enabled only once the confirmation text is typed, which is why
            // the test waits for Enabled before tapping.
            iApp.Type("#confirmationEditText", "delete");
            var delete = iApp.Shown("#deleteAccountButton");
            iApp.WaitFor(() => delete.Enabled);
            iApp.Tap("#deleteAccountButton");
            iApp.Eventually(() => !iApp.SignedIn("leaver@mail.example") && iApp.Find("#PeldevioAccountText") != null);
            // Signing in again with the same details must fail, which shows the account is gone on
            // the server and not only signed out in the app.
            SignInPage("leaver@mail.example", "goodbye-2-all");
            iApp.Shown("The email or password is wrong.");
            iApp.Tap("#dialogCloseButton");
            iApp.Gone("Sign In");
        }

        [Fact]
        public void EachNewsArticleOpens()
        {
            iApp.Home("More");
            iApp.Tap("News");
            iApp.Shown("#label_news_item_message");
            // The articles are counted from the views shown, and each is then opened by its index
            // with the ":i" selector.
            var articles = iApp.Views().Count(v => v.Id == bravarex.Resource.Id.label_news_item_message);
            Assert.Equal(2, articles);
            for (var i = 0; i < articles; i++)
            {
                iApp.Tap("#label_news_item_message:" + i);
                var page = (Android.Webkit.WebView)iApp.Shown("#web_news_article");
                // The Url is null until the page starts loading; with ?. and == true, a null Url
                // counts as not yet loaded instead of throwing.
                iApp.WaitFor(() => page.Url?.StartsWith("https://www.vendor.example/news/") == true);
                iApp.Shown("Update it from the app's System Updates page.");
                iApp.Back();
            }
            iApp.Back();
        }

        [Fact]
        public void AProductRegistrationIsSentWithTheUsersDetailsTheListedProductsAndThePhonesCountry()
        {
            iApp.Home("More");
            var locale = iApp.OnMain(() => System.Globalization.CultureInfo.CurrentUICulture);
            // The UI culture is set to en-GB so the country sent with the form is the one checked
            // below. The earlier culture is kept in locale and set back after the check.
            iApp.OnMain(() => System.Globalization.CultureInfo.CurrentUICulture = new System.Globalization.CultureInfo("en-GB"));
            iApp.Tap("Register Your Products");
            iApp.Shown("KDSM-0001");
            iApp.Shown("MDSM-0002");
            var email = (TextView)iApp.Shown("* Email");
            // The email field must use the text input type with the email address variation.
            Assert.Equal(Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationEmailAddress, iApp.OnMain(() => email.InputType));
            iApp.Type("* Name", "Ann Listener");
            iApp.Type("* Email", "ann@mail.example");
            iApp.Type("* Postcode", "G1 1AA");
            var submit = iApp.Shown("#text_button_product_registration_submit");
            iApp.WaitFor(() => submit.Enabled);
            iApp.Tap("#text_button_product_registration_submit");
            iApp.Shown("Thank you, your products are registered.");
            // One registration form holds the serial numbers of both listed products. They are
            // sorted before the comparison, so the order the app sends them in doesn't matter.
            var form = Server<ProductRegistrationServer>().FormOf("KDSM-0001");
            Assert.Equal(("Ann Listener", "ann@mail.example", "G1 1AA"), ((string)form["name"], (string)form["emailAddress"], (string)form["postCode"]));
            Assert.Equal(new[] { "KDSM-0001", "MDSM-0002" }, form["serialNumbers"].Select(s => (string)s).OrderBy(s => s));
            Assert.Equal("GBR", (string)form["country"]);
            iApp.OnMain(() => System.Globalization.CultureInfo.CurrentUICulture = locale);
            iApp.Back();
        }

        [Fact]
        public void AutoLockIsSetAndKept()
        {
            iApp.Home("More");
            iApp.Tap("Application Settings");
            iApp.Tap(iApp.Activity.GetString(bravarex.Resource.String.general_autoLockPreference));
            iApp.Tap("Never");
            var option = (TextView)InRow(iApp.Activity.GetString(bravarex.Resource.String.general_autoLockPreference), bravarex.Resource.Id.label_settings_item_option);
            iApp.WaitFor(() => option.Text == "Never");
            // The choice must reach the settings file as well as the row's label. Eventually
            // allows for the write to happen after the label changes.
            iApp.Eventually(() => StartedAgain(s => s.Application.AutoLockPreference) == EAutoLockPreference.Never);
            iApp.Back();
        }

        [Fact]
        public void AppUpdatesSayTheAppIsUpToDate()
        {
            iApp.Home("More");
            iApp.Tap("App Updates");
            iApp.Shown(iApp.Activity.GetString(bravarex.Resource.String.app_update_up_to_date));
            iApp.Back();
        }

        [Fact]
        public void TheSoftwareUpdateMenusDeviceEntryOpensSystemUpdates()
        {
            iApp.Home("More");
            const string route = SettingsNavigationHandler.kSoftwareUpdateMenuRoute;
            // The menu view model is built directly through the navigation handler for the
            // software update route, not reached by taps. Its device updates command must then
            // open the page with the update-all button.
            var menu = iApp.OnMain(() => (ISoftwareUpdateMenuViewModel)new SettingsNavigationHandler()
                .GetViewModelForRouteNavigation(route, RouteHelpers.DescribeRoute(route), new PresentationBundleBuilder(true, "More", route)));
            iApp.OnMain(() => menu.CommandShowDeviceUpdates.Execute());
            iApp.Shown("#update_update_all_button");
            iApp.Back();
        }

        [Fact]
        public void TheLoungeAloneIsUpdated()
        {
            // The Kitchen's software version is read before the update, so the check below can
            // show that only the Lounge changed.
            var kitchen = iApp.Volkano("sim-kitchen", d => d.ProxyVolkano.SoftwareVersion);
            iApp.Home("More");
            iApp.Tap("System Updates");
            iApp.Tap("Lounge");
            // The policy button is tapped only when Find returns a view for it.
            if (iApp.Find("#policy_update_button") != null)
            {
                iApp.Tap("#policy_update_button");
            }
            // The ?. lets the poll go on while no device is found under that name, and only a
            // Lounge device reporting the new version ends it.
            iApp.Eventually(() => iApp.Volkano("sim-lounge", d => d?.ProxyVolkano.SoftwareVersion) == "4.101.502");
            Assert.Equal(kitchen, iApp.Volkano("sim-kitchen", d => d.ProxyVolkano.SoftwareVersion));
            Assert.Equal(ESoftwareStatus.Updates_Available, iApp.Volkano("sim-kitchen", d => d.ProxyUpdate.SoftwareStatus.Value.Status));
            iApp.Back();
        }

        [Fact]
        public void ADeviceInFallbackIsNamedAndRecovered()
        {
            // The Kitchen's device object from before fallback is kept. Recovery must bring up a
            // different object that is in its main software.
            var kitchen = iApp.Volkano("sim-kitchen", d => d);
            Assert.True(kitchen.ProxyVolkano.BootToFallback().Wait(TimeSpan.FromSeconds(5)));
            iApp.Home("More");
            iApp.Tap("Device Recovery");
            // In fallback a device has no room: its MAC address stands in for it.
            Assert.Equal(new[] { "00:26:0f:00:00:02", "Studio DSM", "MDSM-0002" }, new[] { "#label_room", "#label_modelid", "#label_productid" }.Select(l => ((TextView)iApp.Shown(l)).Text));
            iApp.Tap("#button_recover");
            iApp.Eventually(() => iApp.Volkano("sim-kitchen", d => d is { IsMain: true } && d != kitchen));
            // Recovery ends with the house listing two rooms again, and then the recovery page's
            // product row goes away.
            iApp.WaitFor(() => iApp.House.RoomList.Count == 2);
            iApp.Gone("#label_productid");
            iApp.Back();
        }

        [Fact]
        public void EachApplicationSettingsRowOpensItsPageAndItsChoiceIsKept()
        {
            iApp.Home("More");
            iApp.Tap("Application Settings");
            // Each entry pairs a row's text and the choice to tap with a test on the application
            // settings as a fresh read of the file finds them.
            foreach (var (row, choice, kept) in new (string, string, Func<bravarex.Core.Settings.Store.IApplicationSettings, bool>)[]
            {
                ("Media Server Layout", "Manual", s => s.UpnpLayoutPreference == EAdaptiveLayoutPreference.Manual),
                ("Default Play Mode", "Play From Here", s => s.DefaultPlayModePreference == EDefaultPlayModePreference.PlayFromHere),
                ("Appearance", "Dark", s => s.AppAppearancePreference == EAppAppearancePreference.Dark),
            })
            {
                var option = (TextView)InRow(row, bravarex.Resource.Id.label_settings_item_option);
                // The current label is kept so the row can be set back by tapping that same text.
                var was = iApp.OnMain(() => option.Text);
                iApp.Tap(row);
                iApp.Tap(choice);
                // The row's label is looked up again after the choice, so the wait checks the view
                // now shown.
                option = (TextView)InRow(row, bravarex.Resource.Id.label_settings_item_option);
                iApp.WaitFor(() => option.Text == choice);
                iApp.Eventually(() => StartedAgain(s => kept(s.Application)));
                // As it was, for the other tests.
                iApp.Tap(row);
                iApp.Tap(was);
                iApp.Shown(row);
            }
            // Each network row must open a page that shows a network name.
            foreach (var network in new[] { "Current Network", "Preferred Network" })
            {
                iApp.Tap(network);
                iApp.Shown("#settings_network_name");
                iApp.Back();
            }
            iApp.Back();
        }

        [Fact]
        public void AnInvalidContactEmailShowsItsMessageAndNoTicketIsSent()
        {
            // The ticket count is taken before the form is sent. After Settle it must be
            // unchanged, so a ticket sent late would still fail the test.
            var tickets = Server<TicketServer>().Tickets.Count;
            iApp.Home("More");
            iApp.Tap("Contact Brightwave");
            iApp.Type("First Name", "Ann");
            iApp.Type("Last Name", "Listener");
            iApp.Type("Email", "ann-at-mail");
            iApp.Type("Comment", "The music stops.");
            iApp.Tap("Send");
            var email = (EditText)iApp.Shown("#EmailText");
            // The text and the error are read together on the main thread.
            Assert.Equal(("ann-at-mail", "Not valid"), iApp.OnMain(() => (email.Text, email.Error)));
            iApp.Settle();
            Assert.Equal(tickets, Server<TicketServer>().Tickets.Count);
            iApp.Back();
        }

        [Fact]
        public void ThePrivacySwitchTurnedOffIsInTheSettingsFile()
        {
            iApp.Home("More");
            iApp.Tap("Privacy Settings");
            var analytics = (Switch)iApp.Shown("#switch_analytics");
            // The switch is expected to start on. The test turns it off, checks the settings file,
            // then turns it on again and checks once more, leaving it as found.
            iApp.WaitFor(() => analytics.Checked);
            iApp.Tap("#switch_analytics");
            iApp.Eventually(() => !StartedAgain(s => s.Application.SendAnalytics));
            iApp.Tap("#switch_analytics");
            iApp.Eventually(() => StartedAgain(s => s.Application.SendAnalytics));
            iApp.Back();
        }

        [Fact]
        public void EveryControlOnTheMorePagesShowsItsWords()
        {
            iApp.Home("More");
            // Null stands for the More page itself: there is nothing to tap into and nothing to go
            // back from.
            foreach (var page in new[] { null, "Application Settings", "Contact Brightwave", "Privacy Settings", "App Updates", "About", "Register Your Products" })
            {
                if (page != null) iApp.Tap(page);
                iApp.Settle();
                // A Button fails when its text is empty, and an EditText fails only when both its
                // text and its hint are empty. Each failing view is listed as page, type and id,
                // so the assertion names it; for the More page the prefix is just ": ".
                Assert.Empty(iApp.Views().Where(v => v is Button b && string.IsNullOrEmpty(b.Text) || v is EditText e && string.IsNullOrEmpty(e.Text + e.Hint))
                    .Select(v => page + ": " + v.GetType().Name + " " + v.Id));
                if (page != null) iApp.Back();
            }
        }

        [Fact]
        public void TheLoungeIsAddedRemovedAndAddedAgain()
        {
            SignInPage("listener@mail.example", "listen-2-music");
            iApp.Eventually(() => iApp.SignedIn("listener@mail.example"));
            iApp.Tap("#PeldevioAccountButton");
            iApp.Tap("Add/Remove Systems");
            // Each call clicks the Lounge's row and waits until the server and the app's
            // association state both agree that the Lounge is added or not added.
            void Tap(bool aAdded)
            {
                var row = InRow("KDSM-0001", bravarex.Resource.Id.settings_product_item);
                iApp.OnMain(() => row.PerformClick());
                iApp.Eventually(() => Server<AccountServer>().HasDevice("KDSM-0001") == aAdded);
                iApp.WaitFor(() => State.Account.CloudAssociations.TryGetValue("KDSM-0001", out var lounge)
                    && lounge.DeviceState == (aAdded ? ECloudAssociationState.AssociatedToCurrentUser : ECloudAssociationState.NotAssociated));
            }
            // From the Lounge not added, and back to that for the other tests.
            if (Server<AccountServer>().HasDevice("KDSM-0001")) Tap(false);
            Tap(true);
            Tap(false);
            Tap(true);
            Tap(false);
            iApp.Back();
            iApp.SignOutOfTheAccount("listener@mail.example");
        }

        [Fact]
        public void SystemRecoveryShowsItsTitle()
        {
            // Wait returns false if booting into fallback takes longer than five seconds, and the
            // assertion then fails.
            Assert.True(iApp.Volkano("sim-kitchen", d => d).ProxyVolkano.BootToFallback().Wait(TimeSpan.FromSeconds(5)));
            iApp.Home("More");
            iApp.Tap("Device Recovery");
            iApp.Shown("#button_recover");
            // The title is polled because it can change after the recover button is already shown.
            iApp.Eventually(() => iApp.Title() == "System Recovery");
            iApp.Back();
            // The Kitchen back in its main software, for the other tests.
            Assert.True(iApp.Volkano("sim-kitchen", d => d).ProxyVolkano.BootToMain().Wait(TimeSpan.FromSeconds(5)));
            // The test ends only when the house lists two rooms again.
            iApp.WaitFor(() => iApp.House.RoomList.Count == 2);
        }

        // A start whose stored access token the account service refuses (it expired): the app's account manager reports
        // that to the app's crash reporter and renews the token with the refresh token, and the user stays signed in.
        [Fact]
        public void AnAccessTokenRefusedAtTheStartIsRenewedWithTheRefreshToken()
        {
            var accounts = Server<AccountServer>();
            var lifetime = accounts.AccessTokenLifetime;
            // Only the tokens issued at this sign-in live three seconds. The finally sets the
            // lifetime back even if sign-in fails, so later sign-ins get tokens with the usual
            // lifetime.
            accounts.AccessTokenLifetime = TimeSpan.FromSeconds(3);
            try
            {
                SignInPage("listener@mail.example", "listen-2-music");
                iApp.Eventually(() => iApp.SignedIn("listener@mail.example"));
            }
            finally { accounts.AccessTokenLifetime = lifetime; }
            var stored = iApp.OnMain(() => State.Account.LinnAccount);
            // Four seconds is longer than the three-second lifetime, so the stored access token
            // has expired when the startup sign-in is dispatched.
            Thread.Sleep(TimeSpan.FromSeconds(4));
            iApp.OnMain(() => iApp.IoC.Resolve<IStore<AppState>>().Dispatch(new bravarex.Core.Account.Store.LinnAccountLoginOnStartup()));
            // A changed refresh token shows the tokens were renewed, and the user must still be
            // signed in.
            iApp.Eventually(() => iApp.OnMain(() => State.Account.LinnAccount.RefreshToken) != stored.RefreshToken && iApp.SignedIn("listener@mail.example"));
            // Result blocks until the crash reporter returns its last report, which must name the
            // refused token's exception.
            Assert.Contains("InvalidTokenException", iApp.IoC.Resolve<linnCrashReport.Interfaces.ICrashReport>().TryGetLastCrashReportData().Result);
            iApp.SignOutOfTheAccount("listener@mail.example");
        }

        // A second start on an install signed in to the account, in a process of its own as the app is on the phone (its
        // stand-in servers started afresh): the service accepts the stored access token, and the start, as App.cs wires it,
        // stays up and signed in.
        [Fact]
        public void ASecondStartKeepsTheSignedInAccount()
        {
            SignInPage("listener@mail.example", "listen-2-music");
            iApp.Eventually(() => iApp.SignedIn("listener@mail.example"));
            ((evtaFen.Settings)iApp.IoC.Resolve<evtaFen.ISettings>()).Flush();
            var install = Path.Combine(Path.GetTempPath(), "bravarex-tests");
            var kept = Path.Combine(Path.GetTempPath(), "bravarex-second-start.kept");
            // The kept folder is deleted first, so no files from an earlier run remain in the
            // copy.
            if (Directory.Exists(kept)) Directory.Delete(kept, true);
            foreach (var file in Directory.GetFiles(install, "*", SearchOption.AllDirectories))
            {
                // Each file keeps its path relative to the install folder, and its folder is
                // created before the copy.
                var copy = Path.Combine(kept, Path.GetRelativePath(install, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            // The test assembly runs again in the same runtime, with the kept folder and the email
            // as arguments. The host consumes the assembly path, so Main sees the folder as its
            // first argument and the email as its second.
            using var start = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(System.Environment.ProcessPath, $"\"{typeof(MoreViewTests).Assembly.Location}\" \"{kept}\" listener@mail.example"));
            // The test waits up to 120000 milliseconds, two minutes, for the second start, and it
            // must exit with 0, which Main gives only on success.
            Assert.True(start.WaitForExit(120000));
            Assert.Equal(0, start.ExitCode);
            iApp.SignOutOfTheAccount("listener@mail.example");
        }

        // The second start's process (dotnet Tests.dll KEPT EMAIL): the app started on the data an earlier start left; it ends
        // with 0 once Browse offers the account's playlists and More shows the account still signed in.
        public static void Main(string[] aArgs)
        {
            try
            {
                // The fixture starts the app on the copied data in the kept folder, not on a fresh
                // install.
                var app = new AppFixture("bravarex-second-start", aArgs[0]);
                // Browse must offer the account's playlists, which needs the stored sign-in to be
                // accepted.
                app.SourceRow("My Playlists");
                app.Home("More");
                app.Eventually(() => app.SignedIn(aArgs[1]));
                // The app's threads don't end of themselves.
                System.Environment.Exit(0);
            }
            catch (Exception e) { Console.Error.WriteLine(e); }
            // Exit(0) doesn't return, so this line is reached only after an exception has been
            // written to standard error.
            System.Environment.Exit(1);
        }
    }
}
