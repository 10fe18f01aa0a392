// The streaming services of the started app's Browse tab as the user meets them: sign in (a wrong password refused), browse
// two levels down, play on the Lounge, the user's own lists, and sign out, down to the simulated devices.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Views;
using CyreTro.Os.App;
using Xunit;

namespace Tests.App005
{
    [Collection("App")]
    public class ServicesViewTests
    {
        private readonly AppFixture iApp;

        public ServicesViewTests(AppFixture aApp) { iApp = aApp; }

        /// <summary>The Browse tab's list of sources for the room, and a tap on a service there.</summary>
        private void Open(string aRoom, string aService)
        {
            iApp.Select(aRoom);
            iApp.Tab("Browse");
            iApp.Tab("Browse");
            iApp.Tap(aService);
        }

        /// <summary>The login form of the service's page, filled in and sent.</summary>
        private void SignIn(string aUsername, string aPassword)
        {
            iApp.Type("#sourceUsernameEntry", aUsername);
            iApp.Type("#sourcePasswordEntry", aPassword);
            iApp.Tap("#signInButton");
        }

        /// <summary>A wrong password refused on the login form, then the right one taken: the login page closes.</summary>
        private void SignIn(string aUsername, string aWrongPassword, string aPassword)
        {
            SignIn(aUsername, aWrongPassword);
            iApp.Shown("Invalid username and password combination");
            SignIn(aUsername, aPassword);
            iApp.Gone("#dialogTitle", 20);
        }

        /// <summary>The logout button on the service's row of the Browse tab.</summary>
        private void SignOut(string aService)
        {
            iApp.Tab("Browse");
            iApp.Tab("Browse");
            var row = (ViewGroup)iApp.Shown(aService).Parent;
            var logout = iApp.OnMain(() => row.FindViewById(bravarex.Resource.Id.browse_item_logout));
            iApp.WaitFor(() => logout.Visibility == ViewStates.Visible);
            iApp.OnMain(() => logout.PerformClick());
        }

        /// <summary>What the room's device plays: the title of its track or station.</summary>
        private string Playing(string aRoom) => iApp.Device(aRoom, r =>
        {
            using var info = r.CreateInfoController();
            var metadata = info.Metadata.Value.Metadata;
            return (metadata?[iApp.Tags.Audio.Title] ?? metadata?[iApp.Tags.Container.Title])?.Value;
        });

        /// <summary>The user name the room's device holds for a service.</summary>
        private string Username(string aRoom, string aService)
        {
            var credentials = new TaskCompletionSource<ICredentialsSubscription>();
            iApp.Device(aRoom, r => { r.Groups.Value.First().CredentialsService.Value.Value.Create(aService, credentials.SetResult); return true; });
            Assert.True(credentials.Task.Wait(TimeSpan.FromSeconds(5)), "timed out");
            return iApp.Device(aRoom, _ => ((IPasswordCredentials)credentials.Task.Result.Credentials.Value).Username);
        }

        [Fact]
        public void TuneInSignedInForTheFullHouseSetsBothRoomsAndPlaysOnTheLounge()
        {
            iApp.Select("Lounge");
            iApp.Tab("Browse");
            iApp.Tab("Browse");
            // The toolbar's settings button opens "Music Sources"; a second tap on a service there signs it in for the house.
            var toolbar = (ViewGroup)iApp.Shown("#rhs_tool");
            iApp.OnMain(() => toolbar.GetChildAt(0).PerformClick());
            iApp.Tap("TuneIn");
            iApp.Tap("TuneIn");
            SignIn("listener", "wrong", "radio-pass");
            iApp.Eventually(() => Username("Lounge", "tunein.com") == "listener" && Username("Kitchen", "tunein.com") == "listener");
            iApp.Back();
            iApp.Gone("Music Sources");
            iApp.Tap("TuneIn");
            iApp.Tap("Music");
            iApp.Tap("Stations");
            iApp.Tap("Hilltop Classical");
            iApp.Eventually(() => Playing("Lounge") == "Hilltop Classical");
            SignOut("TuneIn");
            iApp.Eventually(() => Username("Lounge", "tunein.com") == string.Empty);
            iApp.Select("Kitchen");
            SignOut("TuneIn");
            iApp.Eventually(() => Username("Kitchen", "tunein.com") == string.Empty);
        }

        [Fact]
        public void QobuzSignsInThroughTheDeviceAndLoadsTheUsersLists()
        {
            Open("Lounge", "Qobuz");
            iApp.Tap("Login");
            SignIn("listener@example.org", "wrong", "harbour-lights");
            iApp.Tap("Favourites");
            iApp.Shown("Kite Season");
            iApp.Back();
            iApp.Tap("My Playlists");
            iApp.Shown("My Mix Tape");
            iApp.Back();
            iApp.Tap("Jazz");
            iApp.Tap("Night Shift");
            iApp.Tap("Last Tram");
            iApp.Eventually(() => Playing("Lounge") == "Last Tram");
            SignOut("Qobuz");
            iApp.Eventually(() => Username("Lounge", "qobuz.com") == string.Empty);
        }

        [Fact]
        public void CalmRadioSignsInThroughTheDeviceAndLoadsTheFavourites()
        {
            Open("Lounge", "CalmRadio");
            iApp.Tap("Login");
            SignIn("sleeper", "wrong", "calm-pass");
            iApp.Shown("Rainfall");
            iApp.Tap("Nature Sounds");
            iApp.Tap("Ocean Waves");
            iApp.Eventually(() => Playing("Lounge") == "Ocean Waves");
            SignOut("CalmRadio");
            iApp.Eventually(() => Username("Lounge", "calmradio.com") == string.Empty);
        }

        [Fact]
        public void AirableRadioOpensWithoutSignInAndPlaysAStation()
        {
            Open("Lounge", "airable Radio");
            iApp.Tap("Genres");
            iApp.Tap("Jazz");
            iApp.Tap("Late Night Swing");
            iApp.Eventually(() => Playing("Lounge") == "Late Night Swing");
        }
    }
}
