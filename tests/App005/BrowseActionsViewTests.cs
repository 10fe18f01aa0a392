// The Browse tab's item pages as the user works them: the actions behind an item, its information page, a list
// page's sort button, search and its recent searches, and the cloud playlists reached from an item's actions.
using System.Linq;
using System.Reflection;
using Android.Views;
using Android.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using bravarex.Core.Common.ViewModels.Actions;
using CyreTro.Os.App;
using Xunit;

namespace Tests.App005
{
    [Collection("App")]
    public class BrowseActionsViewTests
    {
        private readonly AppFixture iApp;

        public BrowseActionsViewTests(AppFixture aApp) { iApp = aApp; }

        private void Go(string aSelector = null) => iApp.Go(aSelector);

        // The Browse tab at its list of sources: no dialog open, no search shown.
        internal void BrowseRoot()
        {
            iApp.Home("Browse");
            iApp.Tab("Browse");
            // While a search is shown its bar is expanded and the hint hidden.
            if (iApp.Find("#SearchHint") == null) CloseSearch();
            iApp.Shown("#browse_item_title", 20);
        }

        // The search bar's close button: the first press clears the term, the second closes the search.
        internal void CloseSearch()
        {
            var bar = (SearchView)iApp.Find("#SearchBar");
            iApp.OnMain(() => bar.Iconified = true);
            iApp.OnMain(() => bar.Iconified = true);
            iApp.Shown("#SearchHint");
        }

        internal TextView SearchField()
        {
            var bar = (ViewGroup)iApp.Shown("#SearchBar");
            return iApp.OnMain(() => (TextView)bar.GetChildAt(0));
        }

        private void OpenMusicStore()
        {
            BrowseRoot();
            Go("Music Store");
            iApp.Shown("Kind of Blue");
        }

        internal void SignInToQobuz()
        {
            BrowseRoot();
            if (!iApp.RequiresLogin("Qobuz", "listener@example.org")) return;
            Go("Qobuz");
            Go("Login");
            iApp.SignInToService("listener@example.org", "harbour-lights");
            iApp.Shown("My Qobuz", 20);
            BrowseRoot();
        }

        internal void SignInToTheAccount()
        {
            iApp.Home("More");
            iApp.Shown("#PeldevioAccountText");
            if (iApp.SignedIn("listener@mail.example")) return;
            Go("#PeldevioAccountButton");
            iApp.SignInForm("listener@mail.example", "listen-2-music");
            iApp.Eventually(() => iApp.SignedIn("listener@mail.example"));
        }

        // Runs one of the actions behind an item.
        private void Act(string aActionsButton, string aAction)
        {
            Go(aActionsButton);
            Go(aAction);
            iApp.Gone("#actions_section_title");
        }

        // The actions of the first track of the album "Blue Train", once its tracks are read (a row's actions before then are the album's).
        private void BlueTrainsFirstTrackActions()
        {
            OpenMusicStore();
            Go("Blue Train");
            iApp.Shown("Moment's Notice");
            Go("#ImageViewMenu:0");
        }

        // The add-to-playlist page of the first track of the album "Blue Train".
        private void AddBlueTrainToAPlaylist()
        {
            BlueTrainsFirstTrackActions();
            Go("Add to playlist");
            iApp.Shown("Found 1 track(s)");
        }

        // Opens a cloud playlist from the list of "My Playlists".
        internal void OpenCloudPlaylist(string aName)
        {
            BrowseRoot();
            Go("My Playlists");
            Go(aName);
        }

        // The Kitchen's device taken into or out of standby, as another controller does: the room's cached state changes.
        private void ToggleKitchenStandby()
        {
            var standby = iApp.Device("Kitchen", r => r.Standby.Value == EStandby.eOn) ? EStandby.eOff : EStandby.eOn;
            iApp.Device("Kitchen", r => { r.SetStandby(standby == EStandby.eOn); return true; });
            var kitchen = iApp.Room("Kitchen");
            iApp.WaitFor(() => kitchen.Standby == standby);
            iApp.Settle();
        }

        internal string[] RowTitles() => iApp.Views().Where(v => v.Id == bravarex.Resource.Id.DatumItemTitle).Select(v => iApp.OnMain(() => ((TextView)v).Text)).ToArray();

        [Fact]
        public void AnAlbumsActionsPlayItNowNextAndLaterOnTheLounge()
        {
            iApp.Select("Lounge");
            iApp.Fill("Lounge");
            OpenMusicStore();
            Act("#list_item_actions:0", "Play Now");
            iApp.Eventually(() => iApp.Titles("Lounge").SequenceEqual(new[] { "Blue Train", "Moment's Notice" }));
            Act("#list_item_actions:1", "Play Next");
            iApp.Eventually(() => iApp.Titles("Lounge").SequenceEqual(new[] { "Blue Train", "So What", "Freddie Freeloader", "Blue in Green", "Moment's Notice" }));
            Act("#list_item_actions:0", "Play Later");
            iApp.Eventually(() => iApp.Titles("Lounge").Skip(5).SequenceEqual(new[] { "Blue Train", "Moment's Notice" }));
        }

        [Fact]
        public void ATracksInformationPageListsItsTitleArtistAndDuration()
        {
            BlueTrainsFirstTrackActions();
            Go("Track information");
            var list = (ViewGroup)iApp.Shown("#InformationList");
            iApp.Shown("#InformationItemText");
            var texts = iApp.OnMain(() => Enumerable.Range(0, list.ChildCount).Select(i => list.GetChildAt(i).FindViewById<TextView>(bravarex.Resource.Id.InformationItemText).Text).ToArray());
            Assert.Contains("Blue Train", texts);
            Assert.Contains("John Coltrane", texts);
            Assert.Contains("10:43", texts);
            Go();
            iApp.Gone("#InformationList");
        }

        [Fact]
        public void ASortablePageIsResortedFromItsSortButton()
        {
            SignInToQobuz();
            Go("Qobuz");
            Go("Favourites");
            Go("Elsa Marrow");
            iApp.Shown("Top Tracks");
            Go("#ViewMoreButton:0");
            iApp.Shown("Harbour Song");
            Go("#sortButton");
            Go("Track name");
            var sorted = new[] { "Harbour Song", "Kite Season", "Paper Lanterns", "Undertow" };
            iApp.Eventually(() => iApp.Texts().Where(sorted.Contains).SequenceEqual(sorted));
            iApp.SignOutOf("Qobuz", "listener@example.org");
        }

        [Fact]
        public void ASearchListsItsMatchesBySectionAndIsKeptUnderRecentSearches()
        {
            SignInToQobuz();
            BrowseRoot();
            Go("#SearchHint");
            var field = SearchField();
            iApp.OnMain(() => field.Text = "Blue");
            iApp.Enter("Blue");
            Assert.Equal(bravarex.Resource.Id.SectionHeader, iApp.Shown("Qobuz", 20).Id);
            Go("Blue Hours");
            iApp.Shown("Slow Dawn");
            Go();

            // The term cleared (an empty one searches nothing): the matches go and the recent searches show.
            Go("Blue");
            iApp.OnMain(() => field.Text = string.Empty);
            iApp.Gone("#SectionHeader");
            Assert.Equal("Blue Hours", ((TextView)iApp.Shown("#search_recent_title")).Text);
            Go("#search_recent_remove");
            iApp.Gone("#search_recent_title");
            iApp.Shown(iApp.Activity.GetString(bravarex.Resource.String.search_no_recent_searches));
            CloseSearch();
            iApp.SignOutOf("Qobuz", "listener@example.org");
        }

        [Fact]
        public void ATrackIsAddedToAnExistingCloudPlaylist()
        {
            SignInToTheAccount();
            AddBlueTrainToAPlaylist();
            // Pulled to refresh, as the layout does it (its spinner shown, then its listener told): the spinner stops once the list is back.
            var refresh = (SwipeRefreshLayout)iApp.Shown("#refresh_layout");
            iApp.Shown("Sunday Morning");
            iApp.OnMain(() => { refresh.Refreshing = true; ((SwipeRefreshLayout.IOnRefreshListener)typeof(SwipeRefreshLayout).GetField("iListener", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(refresh)).OnRefresh(); });
            iApp.WaitFor(() => !refresh.Refreshing);
            Go("Sunday Morning");
            iApp.Gone("#service_1_name");
            OpenCloudPlaylist("Sunday Morning");
            iApp.Eventually(() => RowTitles().Contains("Blue Train"));
            iApp.SignOutOfTheAccount("listener@mail.example");
        }

        [Fact]
        public void ANewCloudPlaylistIsCreatedWithATrackThenRenamedAndDeleted()
        {
            SignInToTheAccount();
            AddBlueTrainToAPlaylist();
            Go("New Playlist");
            var create = iApp.Shown("#create_new_button");
            Assert.False(iApp.OnMain(() => create.Enabled));
            iApp.Type("#new_playlist_name", "Late Trains");
            Assert.True(iApp.OnMain(() => create.Enabled));
            Go("#create_new_button");
            iApp.Gone("#service_1_name");
            OpenCloudPlaylist("Late Trains");
            iApp.Eventually(() => RowTitles().SequenceEqual(new[] { "Blue Train" }));

            // Edit mode on the list of playlists: a row's name is edited in place, its delete button asks first.
            Go();
            Go(iApp.Activity.GetString(bravarex.Resource.String.cloudplaylist_header_edit));
            iApp.Type("Late Trains", "Night Trains");
            iApp.Enter("Night Trains");
            Go(iApp.Activity.GetString(bravarex.Resource.String.macos_videofull_edit));
            iApp.Shown("Night Trains");
            Go(iApp.Activity.GetString(bravarex.Resource.String.recent_searches_edit));
            var rows = iApp.Views().Where(v => v.Id == bravarex.Resource.Id.playlist_edit).Select(v => iApp.OnMain(() => ((TextView)v).Text)).ToList();
            Go("#playlist_delete:" + rows.IndexOf("Night Trains"));
            Go(iApp.Activity.GetString(bravarex.Resource.String.cloudplaylist_delete_dialog_yes));
            iApp.Gone("Night Trains");
            iApp.SignOutOfTheAccount("listener@mail.example");
        }

        [Fact]
        public void ATuneInFavouritesPasswordFormIsKeptThroughARoomChange()
        {
            iApp.Select("Lounge");
            BrowseRoot();
            Go("TuneIn");
            Go("Login");
            iApp.Settle();
            iApp.SignInToService("listener", "radio-pass");
            iApp.Settle();
            Go("Music");
            Go("Stations");
            Go("#list_item_actions:0");
            Go("Favourite");
            iApp.Type("#actions_login_password", "wrong");
            Go("#actions_login_button");
            iApp.Shown("Invalid password");
            ToggleKitchenStandby();
            Assert.NotNull(iApp.Find("Invalid password"));
            iApp.Type("#actions_login_password", "radio-pass");
            Go("#actions_login_button");
            iApp.Gone("#actions_login_button");
            Go("#list_item_actions:0");
            Go("Unfavourite");
            iApp.Gone("#actions_section_title");
            ToggleKitchenStandby();
            iApp.SignOutOf("TuneIn", "listener");
        }

        [Fact]
        public void AClosedActionsPageNoLongerReloadsAtARoomChange()
        {
            BlueTrainsFirstTrackActions();
            iApp.Shown("Track information");
            var page = iApp.OnMain(() => new BrowseTests(iApp).Page<ActionsViewModel>());
            var states = 0;
            page.PropertyChanged += (_, e) => states += e.PropertyName == nameof(page.ViewModelState) ? 1 : 0;
            Go();
            iApp.Gone("#actions_section_title");
            ToggleKitchenStandby();
            ToggleKitchenStandby();
            Assert.Equal(0, iApp.OnMain(() => states));
        }

        [Fact]
        public void ADeezerAlbumsActionsFollowItsFavouriteAtOnceAndTheServiceHoldsEachToggle()
        {
            iApp.Select("Lounge");
            BrowseRoot();
            Go("Deezer");
            Go("Login");
            // Slow Current, the fourth item on the page (under New Releases): each toggle's actions offer the next at once,
            // and the open page's My Albums follows it (the album listed there first, the one under New Releases is the fifth).
            iApp.Shown("Slow Current", 20);
            iApp.Settle();
            Act("#action_button:3", "Favourite");
            iApp.Eventually(() => iApp.Texts().Count(t => t == "Slow Current") == 2);
            Act("#action_button:4", "Unfavourite");
            iApp.Eventually(() => iApp.Texts().Count(t => t == "Slow Current") == 1);
            Act("#action_button:3", "Favourite");
            iApp.Eventually(() => iApp.Texts().Count(t => t == "Slow Current") == 2);
            Go("#action_button:4");
            iApp.Shown("Unfavourite");
            Go();
            iApp.Gone("#actions_section_title");
            // Opened afresh: the service held the three toggles, My Albums lists the album.
            Go();
            Go("Deezer");
            iApp.Eventually(() => iApp.Texts().Count(t => t == "Slow Current") == 2);
            Act("#action_button:1", "Unfavourite");
            iApp.SignOutOf("Deezer", "listener (Family)");
        }
    }
}
