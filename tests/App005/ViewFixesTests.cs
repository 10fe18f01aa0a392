// Jobs through the views that broke on their way between pages: an album opened from a track's actions, a search inside
// a service's page signed in on that page, the Rooms tab once the selected room is back on the network, and the
// add-to-playlist page's login button, which opens the account's sign-in page.
using System.ComponentModel;
using System.Linq;
using Android.Views;
using Android.Widget;
using bravarex.Core;
using bravarex.Core.House.ViewModels;
using Redux;
using Xunit;

namespace Tests.App005
{
    [Collection("App")]
    public class ViewFixesTests
    {
        private readonly AppFixture iApp;

        public ViewFixesTests(AppFixture aApp) { iApp = aApp; }

        // The tab at its first page, no dialog open.
        private void TabRoot(string aTab, string aShown)
        {
            iApp.Home(aTab);
            iApp.Tab(aTab);
            iApp.Shown(aShown, 20);
        }

        // Qobuz's page opened signed out, then signed in on that page; the test signs out with Done.
        private void SignInOnQobuzsPage()
        {
            TabRoot("Browse", "#browse_item_title");
            if (!iApp.RequiresLogin("Qobuz", "listener@example.org")) SignOutOfQobuz();
            iApp.Go("Qobuz");
            iApp.Go("Login");
            iApp.SignInToService("listener@example.org", "harbour-lights");
            iApp.Gone("#signInButton", 20);
            iApp.Shown("My Qobuz", 20);
        }

        private void SignOutOfQobuz()
        {
            TabRoot("Browse", "#browse_item_title");
            iApp.SignOutOf("Qobuz", "listener@example.org");
        }

        [Fact]
        public void ViewAlbumFromATracksActionsClosesThemAndOpensTheAlbumOnTheTab()
        {
            SignInOnQobuzsPage();
            iApp.Go("Favourites");
            iApp.Go("Evening Pop");
            iApp.Shown("Harbour Song");
            iApp.Go("#list_item_actions:0");
            iApp.Go("View album");
            iApp.Gone("#actions_section_title");
            iApp.Gone("Harbour Song");
            Assert.Equal("Paper Lanterns", ((TextView)iApp.Shown("#subtitleText")).Text);
            // Back leaves the album for the page the actions were opened on.
            iApp.Go();
            iApp.Shown("Harbour Song");
            SignOutOfQobuz();
        }

        [Fact]
        public void ASearchInsideQobuzsPageFindsItsMatchesOnceSignedInThere()
        {
            SignInOnQobuzsPage();
            iApp.Go("#SearchHint");
            var bar = (ViewGroup)iApp.Shown("#SearchBar");
            var field = iApp.OnMain(() => (TextView)bar.GetChildAt(0));
            iApp.OnMain(() => field.Text = "Blue");
            iApp.Enter("Blue");
            iApp.Shown("Blue Hours", 20);
            // The term cleared, and taken by the app, before the search closes (the next search starts from no term).
            iApp.OnMain(() => field.Text = string.Empty);
            var store = iApp.IoC.Resolve<IStore<AppState>>();
            iApp.Eventually(() => store.GetState().Search.SearchText == string.Empty);
            iApp.OnMain(() => ((SearchView)bar).Iconified = true);
            SignOutOfQobuz();
        }

        // The selected room renamed through its actions: the page waits for a room while it drops off the network, and
        // shows the room's page alone again once it is back under its new name.
        private void Rename(string aRoom, string aName)
        {
            TabRoot("Rooms", "#CellRoom_RoomName");
            iApp.RoomActions(aRoom);
            iApp.Go("Rename Room");
            iApp.Type("#configuration_room_name", aName);
            // The page's state changes twice: to waiting for the room, and back once it is found.
            var house = iApp.House;
            var changes = 0;
            PropertyChangedEventHandler changed = (o, e) => changes += e.PropertyName == nameof(house.ViewModelState) ? 1 : 0;
            iApp.OnMain(() => house.PropertyChanged += changed);
            iApp.Go("#configuration_save_button");
            iApp.WaitFor(() => changes >= 2 && house.ViewModelState == EHouseViewModelState.CurrentRoomAvailable, 30);
            iApp.OnMain(() => house.PropertyChanged -= changed);
            iApp.Shown(aName + " Sources");
            iApp.Eventually(() => iApp.Find("#Rooms_InfoLabel") == null && iApp.Views().Count(v => v.Id == bravarex.Resource.Id.RoomsSelected_SourcesHeader) == 1);
            iApp.Go("#dialogCloseButton");
            iApp.Gone("Rename Room");
        }

        [Fact]
        public void TheRoomsPageShowsARenamedRoomWithoutTheWaitingMessage()
        {
            iApp.WaitFor(() => iApp.House.RoomList.Count == 2);
            iApp.Select("Lounge");
            Rename("Lounge", "Den");
            Rename("Den", "Lounge");
            iApp.WaitFor(() => iApp.House.RoomList.Count == 2);
        }

        [Fact]
        public void TheAddToPlaylistLoginButtonOpensTheSignInPage()
        {
            TabRoot("More", "#PeldevioAccountText");
            if (((TextView)iApp.Find("#PeldevioAccountText")).Text != "Not logged in")
            {
                iApp.Go("#PeldevioAccountButton");
                iApp.Go("#settings_logout_button");
                TabRoot("More", "Not logged in");
            }
            TabRoot("Browse", "#browse_item_title");
            iApp.Go("Music Store");
            iApp.Go("Blue Train");
            iApp.Go("#ImageViewMenu:0");
            iApp.Go("Add to playlist");
            Assert.Equal("Login", ((TextView)iApp.Shown("#login_button")).Text);
            iApp.Go("#login_button");
            iApp.Gone("#login_button");
            iApp.Shown("Sign In");
            iApp.Go("#dialogCloseButton");
            iApp.Gone("Sign In");
        }
    }
}
