// Browse pages as the user works them: the Spotify row's page, the search's filters, a cloud playlist's track dragged and
// deleted, a Qobuz user playlist edited down to the stand-in server, the Qobuz page's sections read in full, and the titles
// of the search and of a service signed in on its page.
using System.Linq;
using System.Net.Http;
using Android.Widget;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.App005
{
    /// <summary>
    /// Sharing the "App" collection makes xUnit run these tests one at a time with the other
    /// classes that use the same started app, so each test here ends by signing out or returning to
    /// a page the next can start from.
    /// </summary>
    [Collection("App")]
    public class BrowsePagesViewTests
    {
        private readonly AppFixture iApp;
        private readonly BrowseActionsViewTests iBrowse;

        public BrowsePagesViewTests(AppFixture aApp)
        {
            iApp = aApp;
            // The helpers for signing in, opening the root and reading row titles come from
            // BrowseActionsViewTests, built on the same fixture so both act on one app.
            iBrowse = new BrowseActionsViewTests(aApp);
        }

        private void Go(string aSelector = null) => iApp.Go(aSelector);

        // The titles of a Qobuz playlist's tracks as the stand-in server holds them.
        private static string[] QobuzPlaylist(string aId)
        {
            // Each call builds a new client and blocks on Result, so every poll of Eventually in
            // the callers makes a fresh request.
            var reply = new HttpClient(new Xamarin.Android.Net.AndroidClientHandler())
                .GetStringAsync($"https://www.qobuz.com/api.json/0.2/playlist/get?app_id=tests&extra=tracks&playlist_id={aId}").Result;
            // Titles keep the order of tracks.items, so the callers' SequenceEqual checks order as
            // well as content.
            return JObject.Parse(reply)["tracks"]["items"].Select(t => (string)t["title"]).ToArray();
        }

        [Fact]
        public void TheSpotifyRowOpensItsPage()
        {
            iBrowse.BrowseRoot();
            Go("Spotify");
            Assert.Equal("Get Spotify", ((TextView)iApp.Shown("#ButtonOpenGetSpotify")).Text);
            Assert.Equal("Spotify", iApp.Title());
            Go();
            // The button being gone shows that the Spotify page was really left.
            iApp.Gone("#ButtonOpenGetSpotify");
        }

        [Fact]
        public void ASearchsFiltersFindTracksAndStations()
        {
            iBrowse.SignInToQobuz();
            Go("#SearchHint");
            var field = iBrowse.SearchField();
            // The field's text is set on the main thread before Enter submits it.
            iApp.OnMain(() => field.Text = "Blue");
            iApp.Enter("Blue");
            Go("track");
            iApp.Shown("Blue Hours (Radio Edit)", 20);
            Go("station");
            iApp.Shown("Blue Lagoon Radio", 20);
            // Choosing the station filter must hide the track found under the track filter.
            iApp.Gone("Blue Hours (Radio Edit)");
            // The search keeps the filter chosen last: the first one is chosen again for the next search.
            Go("album");
            iApp.Shown("Blue Hours", 20);
            // Clearing the field and signing out leaves the next test an empty search and a
            // signed-out Qobuz.
            iApp.OnMain(() => field.Text = string.Empty);
            iBrowse.CloseSearch();
            iApp.SignOutOf("Qobuz", "listener@example.org");
        }

        [Fact]
        public void ACloudPlaylistsDraggedTrackShowsInItsPlaceAndADeletedTracksCountFollows()
        {
            iBrowse.SignInToTheAccount();
            iBrowse.OpenCloudPlaylist("Sunday Morning");
            // The rows are copied only once "Lanterns" is listed, so the expected order is built
            // from the whole loaded list.
            iApp.Eventually(() => iBrowse.RowTitles().Contains("Lanterns"));
            var rows = iBrowse.RowTitles().ToList();
            // The edit button is found by its resource string rather than fixed text.
            Go(iApp.Activity.GetString(bravarex.Resource.String.common_toolbar_button_edit));
            iApp.Drag("Slow Tide", 1);
            // The expected order moves "Slow Tide" to index 1: for example, [Lanterns, Dawn, Slow
            // Tide] becomes [Lanterns, Slow Tide, Dawn].
            rows.Remove("Slow Tide");
            rows.Insert(1, "Slow Tide");
            iApp.Eventually(() => iBrowse.RowTitles().SequenceEqual(rows));

            // Index 1 is now the dragged "Slow Tide", so its own row menu is opened.
            Go("#ImageViewMenu:1");
            Go("Delete track");
            iApp.Eventually(() => !iBrowse.RowTitles().Contains("Slow Tide"));
            // rows still holds the count from before the deletion: 5 rows means the header must
            // start "4 Tracks,".
            iApp.Eventually(() => iApp.Texts().Any(t => t.StartsWith($"{rows.Count - 1} Tracks,")));
            iApp.SignOutOfTheAccount("listener@mail.example");
        }

        [Fact]
        public void AQobuzUserPlaylistsTrackIsMovedAndAnotherRemoved()
        {
            iBrowse.SignInToQobuz();
            Go("Qobuz");
            Go("My Playlists");
            Go("Dock Walks");
            iApp.Shown("Coda");
            Go(iApp.Activity.GetString(bravarex.Resource.String.common_toolbar_button_edit));
            iApp.Drag("Last Tram", 1);
            // The server's copy of Dock Walks, read by id 7103, is polled until it reports the new
            // order.
            iApp.Eventually(() => QobuzPlaylist("7103").SequenceEqual(new[] { "Undertow", "Last Tram", "Coda" }));

            // Waiting for "Coda" to be last makes index 2 its row's menu.
            iApp.Eventually(() => iBrowse.RowTitles().Last() == "Coda");
            Go("#ImageViewMenu:2");
            Go("Remove from playlist");
            iApp.Eventually(() => QobuzPlaylist("7103").SequenceEqual(new[] { "Undertow", "Last Tram" }));
            iApp.Gone("Coda");
            iApp.SignOutOf("Qobuz", "listener@example.org");
        }

        // The first load signs in on the page, when the sections' lists are read again as the service's user comes.
        [Fact]
        public void TheQobuzPageShowsEverySectionsItemsEachTime()
        {
            iBrowse.BrowseRoot();
            // An account already signed in is signed out first, so the page must take the login
            // path.
            if (!iApp.RequiresLogin("Qobuz", "listener@example.org")) iApp.SignOutOf("Qobuz", "listener@example.org");
            Go("Qobuz");
            Go("Login");
            iApp.SignInToService("listener@example.org", "harbour-lights");
            iApp.Gone("#signInButton", 20);
            // Ten reloads must each show "My Qobuz" and lose every "..." placeholder, that is,
            // fill every section.
            for (var i = 0; i < 10; i++)
            {
                iApp.Shown("My Qobuz", 20);
                iApp.Eventually(() => !iApp.Texts().Contains("..."));
                iBrowse.BrowseRoot();
                Go("Qobuz");
            }
            iBrowse.BrowseRoot();
            iApp.SignOutOf("Qobuz", "listener@example.org");
        }

        [Fact]
        public void TheSearchOnBrowseAndDeezersPageShowTheirOwnTitles()
        {
            iBrowse.BrowseRoot();
            Go("#SearchHint");
            iApp.Tab("Queue");
            iApp.Tab("Browse");
            // Leaving for Queue and coming back keeps the search open with its filters, and the
            // title stays "Browse".
            iApp.Shown("#search_filters");
            Assert.Equal("Browse", iApp.Title());
            iBrowse.CloseSearch();

            // Whether Deezer needs a login is read before its row is opened, since only then is
            // "Login" tapped.
            var signIn = iApp.RequiresLogin("Deezer", "listener (Family)");
            Go("Deezer");
            if (signIn) Go("Login");
            iApp.Shown("Road Trip", 20);
            Assert.Equal("Deezer", iApp.Title());
            Assert.Equal("Search Deezer", ((TextView)iApp.Shown("#SearchHint")).Text);
            iBrowse.BrowseRoot();
            iApp.SignOutOf("Deezer", "listener (Family)");
        }
    }
}
