// A streaming service's own lists of the user ("My Playlists" of Qobuz and TIDAL) as the user works them: sorted from the
// list's sort button, a playlist renamed through its details, TIDAL's favourite tracks, and a playlist's count after a removal.
using System;
using System.Linq;
using Xunit;

namespace Tests.App005
{
    [Collection("App")]
    public class UserPlaylistsViewTests
    {
        private readonly AppFixture iApp;
        private readonly BrowseActionsViewTests iBrowse;
        private readonly ServicesViewTests iServices;

        public UserPlaylistsViewTests(AppFixture aApp)
        {
            iApp = aApp;
            iBrowse = new BrowseActionsViewTests(aApp);
            iServices = new ServicesViewTests(aApp);
        }

        private void SignInToTidal()
        {
            iBrowse.BrowseRoot();
            if (!iApp.RequiresLogin("TIDAL", "listener@example.org")) return;
            iApp.Go("TIDAL");
            iApp.Go("Login");
            iServices.SignInOnThePage("listener@example.org", "tide-pass");
            iApp.Gone("#dialogTitle", 20);
        }

        // The service's "My Playlists" page of the signed-in user, once it shows the playlist.
        private void OpenMyPlaylists(string aService, string aPlaylist)
        {
            iBrowse.BrowseRoot();
            iApp.Go(aService);
            iApp.Go("My Playlists");
            iApp.Eventually(() => iBrowse.RowTitles().Contains(aPlaylist));
        }

        // Renamed through the playlist's actions and its details page; the list, opened again, is read afresh from the service.
        private void Rename(string aService, string aName, string aNewName)
        {
            OpenMyPlaylists(aService, aName);
            iApp.Go("#list_item_actions:" + Array.IndexOf(iBrowse.RowTitles(), aName));
            iApp.Go("Modify playlist details");
            iApp.Type("#metadata_name_input", aNewName);
            iApp.Go("#modify_update_button");
            iApp.Gone("#metadata_name_input");
            iApp.Go();
            iApp.Go("My Playlists");
            iApp.Eventually(() => iBrowse.RowTitles().Contains(aNewName) && !iBrowse.RowTitles().Contains(aName));
        }

        [Fact]
        public void QobuzMyPlaylistsIsResortedByNameFromItsSortButton()
        {
            iBrowse.SignInToQobuz();
            OpenMyPlaylists("Qobuz", "Dock Walks");
            iApp.Eventually(() => iBrowse.RowTitles().Length == 3);
            Assert.False(iBrowse.RowTitles().SequenceEqual(iBrowse.RowTitles().Order()));
            iApp.Go("#sortButton");
            iApp.Go("Playlist name");
            iApp.Eventually(() => iBrowse.RowTitles() is var rows && rows.Length == 3 && rows.SequenceEqual(rows.Order()));
            iApp.SignOutOf("Qobuz", "listener@example.org");
        }

        [Fact]
        public void AQobuzPlaylistIsRenamedThroughItsDetails()
        {
            iBrowse.SignInToQobuz();
            Rename("Qobuz", "Rainy Sundays", "Rainy Mondays");
            iApp.SignOutOf("Qobuz", "listener@example.org");
        }

        // A name with an ampersand reaches the details page whole when they are opened again.
        [Fact]
        public void AQobuzPlaylistNamedWithAnAmpersandOpensItsDetailsWithTheWholeName()
        {
            iBrowse.SignInToQobuz();
            Rename("Qobuz", "Dock Walks", "Dock Walks & Piers");
            iApp.Go("#list_item_actions:" + Array.IndexOf(iBrowse.RowTitles(), "Dock Walks & Piers"));
            iApp.Go("Modify playlist details");
            iApp.Eventually(() => ((Android.Widget.EditText)iApp.Shown("#metadata_name_input")).Text == "Dock Walks & Piers");
            iApp.Go();
            Rename("Qobuz", "Dock Walks & Piers", "Dock Walks");
            iApp.SignOutOf("Qobuz", "listener@example.org");
        }

        [Fact]
        public void ATidalPlaylistIsRenamedThroughItsDetails()
        {
            SignInToTidal();
            Rename("TIDAL", "Rainy Sundays", "Rainy Mondays");
            iApp.SignOutOf("TIDAL", "listener@example.org");
        }

        [Fact]
        public void TidalFavouriteTracksListsTheUsersTracks()
        {
            SignInToTidal();
            iBrowse.BrowseRoot();
            iApp.Go("TIDAL");
            iApp.Go("Favourite Tracks");
            iApp.Gone("Favourite Albums");
            iApp.Shown("Last Ferry Home");
            iApp.SignOutOf("TIDAL", "listener@example.org");
        }

        // The user's playlist "Rainy Sundays" (renamed "Rainy Mondays" by another test) of two tracks: a track removed in edit
        // mode, the header counts one at once.
        private void RemoveATrackFromRainySundays(string aService)
        {
            iBrowse.BrowseRoot();
            iApp.Go(aService);
            iApp.Go("My Playlists");
            iApp.Eventually(() => iBrowse.RowTitles().Any(t => t.StartsWith("Rainy")));
            iApp.Go(iBrowse.RowTitles().First(t => t.StartsWith("Rainy")));
            iApp.Shown("2 Tracks");
            iApp.Eventually(() => iBrowse.RowTitles().Length == 2);
            iApp.Go(iApp.Activity.GetString(bravarex.Resource.String.common_toolbar_button_edit));
            iApp.Go("#ImageViewMenu:1");
            iApp.Go("Remove from playlist");
            iApp.Shown("1 Tracks");
            iApp.SignOutOf(aService, "listener@example.org");
        }

        [Fact]
        public void AQobuzAndATidalPlaylistsCountFollowsATrackRemoved()
        {
            iBrowse.SignInToQobuz();
            RemoveATrackFromRainySundays("Qobuz");
            SignInToTidal();
            RemoveATrackFromRainySundays("TIDAL");
        }
    }
}
