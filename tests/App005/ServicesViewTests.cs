// The streaming services of the started app's Browse tab as the user meets them: sign in (a wrong password refused), browse
// two levels down, play on the Lounge, the user's own lists, and sign out, down to the simulated devices.
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Views;
using Android.Widget;
using CyreTro.Os.App;
using Xunit;

namespace Tests.App005
{
    [Collection("App")]
    public class ServicesViewTests
    {
        private readonly AppFixture iApp;

        public ServicesViewTests(AppFixture aApp) { iApp = aApp; }

        private void Tap(string aSelector)
        {
            iApp.Settle();
            iApp.Go(aSelector);
        }

        /// <summary>The Browse tab's list of sources for the room, and a tap on a service there.</summary>
        private void Open(string aRoom, string aService)
        {
            iApp.Select(aRoom);
            var row = iApp.SourceRow(aService);
            iApp.Settle();
            iApp.OnMain(() => row.PerformClick());
        }

        /// <summary>The login form of the service's page, filled in and sent.</summary>
        private void SignIn(string aUsername, string aPassword)
        {
            iApp.Settle();
            iApp.SignInToService(aUsername, aPassword);
        }

        /// <summary>A wrong password refused on the login form, then the right one taken: the login page closes.</summary>
        private void SignIn(string aUsername, string aWrongPassword, string aPassword)
        {
            SignIn(aUsername, aWrongPassword);
            iApp.Shown("Invalid username and password combination");
            SignIn(aUsername, aPassword);
            iApp.Gone("#dialogTitle", 20);
        }

        /// <summary>The service opened on the Lounge and signed in on its login form, a wrong password refused first.</summary>
        private void SignIn(string aService, string aUsername, string aWrongPassword, string aPassword)
        {
            Open("Lounge", aService);
            Tap("Login");
            SignIn(aUsername, aWrongPassword, aPassword);
        }

        /// <summary>The service's sign-in page in the login page's web view, its form filled in and sent.</summary>
        internal void SignInOnThePage(string aUsername, string aPassword)
        {
            iApp.Type("username", aUsername);
            iApp.Type("password", aPassword);
            Tap("Log in");
        }

        /// <summary>Signed out on the Lounge's row: the Lounge's device then holds no user for the service.</summary>
        private void SignOut(string aService, string aUser, string aServiceId)
        {
            iApp.SignOutOf(aService, aUser);
            iApp.Eventually(() => Username("Lounge", aServiceId) == string.Empty);
        }

        /// <summary>Taps down the pages to an item, which the Lounge's device then plays.</summary>
        private void PlayOnTheLounge(params string[] aTaps)
        {
            foreach (var tap in aTaps) Tap(tap);
            iApp.Eventually(() => Playing("Lounge") == aTaps.Last());
        }

        /// <summary>What the room's device plays: the title of its track or station.</summary>
        private string Playing(string aRoom) => Info(aRoom, i => (i.Metadata?[iApp.Tags.Audio.Title] ?? i.Metadata?[iApp.Tags.Container.Title])?.Value);

        /// <summary>What the room's device reports of the item it plays.</summary>
        private T Info<T>(string aRoom, Func<IInfoMetadata, T> aRead) => iApp.Device(aRoom, r =>
        {
            using var info = r.CreateInfoController();
            return aRead(info.Metadata.Value);
        });

        /// <summary>A service's credentials on the room's device.</summary>
        private ICredentialsSubscription Credentials(string aRoom, string aService)
        {
            var credentials = new TaskCompletionSource<ICredentialsSubscription>();
            iApp.Device(aRoom, r => { r.Groups.Value.First().CredentialsService.Value.Value.Create(aService, credentials.SetResult); return true; });
            Assert.True(credentials.Task.Wait(TimeSpan.FromSeconds(5)), "timed out");
            return credentials.Task.Result;
        }

        /// <summary>The user name the room's device holds for a service.</summary>
        private string Username(string aRoom, string aService)
        {
            var credentials = Credentials(aRoom, aService);
            return iApp.Device(aRoom, _ => ((IPasswordCredentials)credentials.Credentials.Value).Username);
        }

        /// <summary>The tokens the room's device holds for TIDAL.</summary>
        private string[] Tokens(string aRoom)
            => iApp.Device(aRoom, r => r.Groups.Value.First().OAuthService.Value.Value.ServiceStatus.Value.Services.Single(s => s.Id == "tidalhifi.com").Tokens.Select(t => t.Id).ToArray());

        /// <summary>The service's sign-in form for the house: the toolbar's settings button opens "Music Sources", where a second
        /// tap on the service signs it in for the house.</summary>
        private void OpenTheFullHouseForm(string aService)
        {
            iApp.Select("Lounge");
            iApp.SourceRow(aService);
            var toolbar = (ViewGroup)iApp.Shown("#rhs_tool");
            iApp.OnMain(() => toolbar.GetChildAt(0).PerformClick());
            Tap(aService);
            Tap(aService);
        }

        [Fact]
        public void TuneInSignedInForTheFullHouseSetsBothRoomsAndPlaysOnTheLounge()
        {
            OpenTheFullHouseForm("TuneIn");
            SignIn("listener", "wrong", "radio-pass");
            iApp.Eventually(() => Username("Lounge", "tunein.com") == "listener" && Username("Kitchen", "tunein.com") == "listener");
            iApp.Back();
            iApp.Gone("Music Sources");
            PlayOnTheLounge("TuneIn", "Music", "Stations", "Hilltop Classical");
            SignOut("TuneIn", "listener", "tunein.com");
            var kitchen = Credentials("Kitchen", "tunein.com");
            Assert.True(iApp.Device("Kitchen", _ => kitchen.Clear()).Wait(TimeSpan.FromSeconds(5)), "timed out");
        }

        [Fact]
        public void QobuzSignsInThroughTheDeviceAndLoadsTheUsersLists()
        {
            SignIn("Qobuz", "listener@example.org", "wrong", "harbour-lights");
            Tap("Favourites");
            iApp.Shown("Kite Season");
            iApp.Back();
            Tap("My Playlists");
            iApp.Shown("My Mix Tape");
            iApp.Back();
            PlayOnTheLounge("Jazz", "Night Shift", "Last Tram");
            SignOut("Qobuz", "listener@example.org", "qobuz.com");
        }

        [Fact]
        public void CalmRadioSignsInThroughTheDeviceLoadsTheFavouritesAndPlaysAMembersPaidStream()
        {
            SignIn("CalmRadio", "sleeper", "wrong", "calm-pass");
            iApp.Shown("Rainfall", 20);
            PlayOnTheLounge("Nature Sounds", "Rainfall");
            Assert.EndsWith("/vip/rainfall-320.mp3", Uri.UnescapeDataString(Info("Lounge", i => i.Uri)));
            SignOut("CalmRadio", "sleeper", "calmradio.com");
        }

        [Fact]
        public void TidalSignsInOnItsLoginPageAndPlaysOnTheLounge()
        {
            Open("Lounge", "TIDAL");
            Tap("Login");
            SignInOnThePage("listener@example.org", "wrong");
            iApp.Shown("Wrong user name or password");
            SignInOnThePage("listener@example.org", "tide-pass");
            iApp.Gone("#dialogTitle", 20);
            iApp.Eventually(() => Tokens("Lounge").Any());
            Tap("My Playlists");
            iApp.Shown("My Mix Tape");
            iApp.Back();
            // The service's page, whose sections ("New Albums" among them) list "Night Ferries" too.
            iApp.Shown("New Albums");
            Tap("Favourite Albums");
            iApp.Gone("New Albums");
            iApp.Shown("Night Ferries");
            iApp.Back();
            iApp.Shown("New Albums");
            PlayOnTheLounge("Indie", "Harbour Lights");
            iApp.SignOutOf("TIDAL", "listener@example.org");
            iApp.Eventually(() => !Tokens("Lounge").Any());
        }

        [Fact]
        public void DeezerSignsInOnItsPageAndPlaysOnTheLounge()
        {
            Open("Lounge", "Deezer");
            Tap("Login");
            iApp.Gone("#dialogTitle", 20);
            iApp.Shown("Road Trip");
            PlayOnTheLounge("Harbour Lights", "Low Water");
            iApp.SignOutOf("Deezer", "listener (Family)");
        }

        [Fact]
        public void CloudPlaylistsOpenWithTheAccountAndPlayOnTheLounge()
        {
            Open("Lounge", "My Playlists");
            Tap("Login");
            iApp.SignInForm("listener@mail.example", "listen-2-music");
            PlayOnTheLounge("Sunday Morning", "Lanterns");
            iApp.SignOutOfTheAccount("listener@mail.example");
        }

        [Fact]
        public void TuneInFavouriteAsksForThePasswordAndAPresetReadsUnfavourite()
        {
            Open("Lounge", "TuneIn");
            Tap("Login");
            SignIn("listener", "radio-pass");
            Tap("Music");
            Tap("Stations");
            // Hilltop Classical, the second row, is one of the user's presets.
            Tap("#list_item_actions:1");
            iApp.Shown("Unfavourite");
            iApp.Back();
            Tap("#list_item_actions:0");
            Tap("Favourite");
            iApp.Type("#actions_login_password", "wrong");
            Tap("#actions_login_button");
            iApp.Shown("Invalid password");
            iApp.Type("#actions_login_password", "radio-pass");
            Tap("#actions_login_button");
            iApp.Gone("#actions_login_button");
            Tap("#list_item_actions:0");
            Tap("Unfavourite");
            iApp.Gone("#actions_section_title");
            SignOut("TuneIn", "listener", "tunein.com");
        }

        [Fact]
        public void ASignInFormWithAnEmptyPasswordKeepsItsButtonDisabled()
        {
            Open("Lounge", "Qobuz");
            Tap("Login");
            iApp.Type("#sourceUsernameEntry", "listener@example.org");
            var button = iApp.Shown("#signInButton");
            Assert.False(iApp.OnMain(() => button.Enabled));
            iApp.Type("#sourcePasswordEntry", "harbour-lights");
            Assert.True(iApp.OnMain(() => button.Enabled));
            iApp.Home("Browse");
        }

        [Fact]
        public void ADeezerAlbumIsFavouritedAndThenListedInMyAlbums()
        {
            Open("Lounge", "Deezer");
            Tap("Login");
            iApp.Shown("Slow Current", 20);
            // The actions of the fourth item on the page: Slow Current, under New Releases.
            Tap("#action_button:3");
            Tap("Favourite");
            iApp.Gone("#actions_section_title");
            // Opened afresh, the service's page lists the album under My Albums too.
            iApp.Back();
            Open("Lounge", "Deezer");
            iApp.Eventually(() => iApp.Texts().Count(t => t == "Slow Current") == 2);
            Tap("#action_button:1");
            Tap("Unfavourite");
            iApp.Gone("#actions_section_title");
            iApp.SignOutOf("Deezer", "listener (Family)");
        }

        [Fact]
        public void WithTheKitchenSelectedEachServiceRowSettles()
        {
            iApp.Select("Kitchen");
            foreach (var service in new[] { "TuneIn", "CalmRadio", "Deezer", "Qobuz", "TIDAL" })
            {
                Assert.True(iApp.RequiresLogin(service, null));
            }
            iApp.Select("Lounge");
        }

        [Fact]
        public void AirableRadioOpensWithoutSignInAndPlaysAStation()
        {
            Open("Lounge", "airable Radio");
            PlayOnTheLounge("Genres", "Jazz", "Late Night Swing");
        }

        [Fact]
        public void OnTheKitchenASignInItsDeviceRefusesSaysItFailedAndTuneInSignsIn()
        {
            // The Kitchen's device has no Qobuz and no CalmRadio.
            foreach (var (service, user, password) in new[] { ("Qobuz", "listener@example.org", "harbour-lights"), ("CalmRadio", "sleeper", "calm-pass") })
            {
                Open("Kitchen", service);
                Tap("Login");
                SignIn(user, password);
                iApp.Shown("Login Error", 20);
                Assert.StartsWith("Login error", ((TextView)iApp.Shown("#errorMessageLabel")).Text);
                iApp.Home("Browse");
                Assert.StartsWith("Login error", iApp.Subtitle(service));
            }
            Open("Kitchen", "TuneIn");
            Tap("Login");
            SignIn("listener", "radio-pass");
            iApp.Gone("#dialogTitle", 20);
            iApp.SignOutOf("TuneIn", "listener");
            iApp.Eventually(() => Username("Kitchen", "tunein.com") == string.Empty);
            iApp.Select("Lounge");
        }

        [Fact]
        public void TheFullHouseSignInFormSetsTheServiceUpLater()
        {
            OpenTheFullHouseForm("TuneIn");
            Tap("Set Up Later");
            iApp.Gone("#dialogTitle");
            iApp.Back();
            iApp.Gone("Music Sources");
            // Switched off by the first tap, the service is on the Browse tab again, still asking for a login.
            Assert.True(iApp.RequiresLogin("TuneIn", null));
        }
    }
}
