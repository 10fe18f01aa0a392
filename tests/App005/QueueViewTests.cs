// The Queue tab of the started app, as the user edits it: select and delete, drag a track, favourite a service's track;
// a row's actions, the selection shown, each row's artwork, Play on an empty queue; two touching moves kept as one target.
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using bravarex.Core.Queue;
using bravarex.Core.Queue.ViewModels.Helpers;
using CyreTro.Os.App;
using StreamingService;
using Xunit;
using Range = Core.Common.Support.Range;

namespace Tests.App005
{
    /// <summary>
    /// Every test in the "App" collection drives the same started app through one fixture, so
    /// whatever a test leaves behind, such as the selected room, edit mode or the tracks on the
    /// Lounge, is what the next test starts from; Show undoes edit mode for this reason.
    /// </summary>
    [Collection("App")]
    public class QueueViewTests
    {
        private readonly AppFixture iApp;

        public QueueViewTests(AppFixture aApp) { iApp = aApp; }

        /// <summary>
        /// Reads one of the app's string resources on the main thread, so the Edit and Done buttons
        /// are found by the text the app itself shows.
        /// </summary>
        private string Text(int aId) => iApp.OnMain(() => iApp.Activity.GetString(aId));

        /// <summary>
        /// Every track gets the same album and artist tags, so the queue groups them under one
        /// header row ahead of their own rows.
        /// </summary>
        private IMediaMetadata[] Album(params string[] aTitles)
            => aTitles.Select(t => iApp.Track(t, null, (iApp.Tags.Audio.Album, "Kind of Blue"), (iApp.Tags.Audio.Artist, "Miles Davis"))).ToArray();

        /// <summary>
        /// Uses Last rather than First because the header row carries its first track's title: for
        /// "So What" the header comes first and the track row last, so the track row is returned; a
        /// title with no row throws.
        /// </summary>
        private IQueueItem Row(string aTitle) => iApp.OnMain(() => iApp.Queue.QueueItems.Last(i => i[iApp.Tags.Audio.Title].Value == aTitle));

        // The Lounge's queue out of edit mode, once it shows the tracks put on the device.
        private void Show(params IMediaMetadata[] aTracks)
        {
            // The room is selected and filled before the Queue tab is shown, so the tab opens on
            // the Lounge's new tracks.
            iApp.Select("Lounge");
            iApp.FillWith("Lounge", aTracks);
            iApp.Home("Queue");
            // A Done button means an earlier test left the queue in edit mode; after tapping it,
            // the wait for Edit makes sure edit mode has closed before the rows are read.
            if (iApp.Find(Text(bravarex.Resource.String.action_Done)) != null)
            {
                Done();
                iApp.Shown(Text(bravarex.Resource.String.action_Edit));
            }
            var (queue, titles) = (iApp.Queue, aTracks.Select(t => t[iApp.Tags.Audio.Title].Value).ToArray());
            // Header rows are skipped, so three tracks of one album give four rows but the three
            // titles that are compared, in order.
            iApp.WaitFor(() => queue.QueueItems.Where(i => i is not IQueueItemHeader).Select(i => i[iApp.Tags.Audio.Title].Value).SequenceEqual(titles));
        }

        private void Edit()
        {
            // The wait for Done matters: taps made before edit mode opens would select tracks
            // instead of marking them.
            iApp.Tap(Text(bravarex.Resource.String.action_Edit));
            iApp.Shown(Text(bravarex.Resource.String.action_Done));
        }

        private void Done() => iApp.Tap(Text(bravarex.Resource.String.action_Done));

        [Fact]
        public void TheQueueTabIsTitledQueue()
        {
            // The title view is taken once, and each switch of tab is then checked by waiting on
            // that view's text.
            var title = (TextView)iApp.Shown("#tvTitle");
            iApp.Home("Rooms");
            iApp.WaitFor(() => title.Text == "Rooms");
            iApp.Tab("Queue");
            iApp.WaitFor(() => title.Text == "Queue");
        }

        [Fact]
        public void SelectingThePlayingTrackAndAnotherAndDeletingThemLeavesTheRestOnTheDevice()
        {
            Show(Album("So What", "Freddie Freeloader", "Blue in Green"));
            var queue = iApp.Queue;
            iApp.Tap("Blue in Green");
            // Out of edit mode, a tap makes the row the queue's Selected item; here that is the
            // track named as the playing one below.
            iApp.WaitFor(() => queue.QueueItems.Any(i => i.Selected && i[iApp.Tags.Audio.Title].Value == "Blue in Green"));
            Edit();
            // The album's header row comes first, titled as its first track.
            iApp.Tap("Blue in Green");
            // ":1" picks the second view showing "So What", which is the track row, since the
            // header takes index 0.
            iApp.Tap("So What:1");
            iApp.Tap("Freddie Freeloader");
            iApp.Tap("Freddie Freeloader");
            var (playing, other) = (Row("Blue in Green"), Row("Freddie Freeloader"));
            iApp.WaitFor(() => queue.SelectedCount == 2 && queue.IsItemSelected(playing) && !queue.IsItemSelected(other));
            iApp.Tap("#cta_delete");
            iApp.Eventually(() => iApp.Titles("Lounge").SequenceEqual(new[] { "Freddie Freeloader" }));
            Done();
        }

        [Fact]
        public void AFastTwoRowDragMovesTheTrackOnce()
        {
            Show(Album("So What", "Freddie Freeloader", "Blue in Green", "All Blues"));
            Edit();
            // Moving the first track down two rows gives [Freddie Freeloader, Blue in Green, So
            // What, All Blues]; any other order on the device fails the check.
            iApp.Drag("So What:1", 2);
            iApp.Eventually(() => iApp.Titles("Lounge").SequenceEqual(new[] { "Freddie Freeloader", "Blue in Green", "So What", "All Blues" }));
            Done();
        }

        [Fact]
        public void TwoTouchingMovesShareOneTargetCoveringBoth()
        {
            // Reading each range as a start and a count, the first move's target covers rows 3 to
            // 5 and the second's rows 0 to 2; since they touch at 3, a single target Range(0, 6)
            // is expected.
            var map = new ReorderMap(new Range(0, 3), new Range(3, 3));
            map.Add(new Range(6, 3), new Range(0, 3));
            Assert.Equal(new[] { new Range(0, 6) }, map.Targets);
        }

        [Fact]
        public void ARowsMenuOpensItsActionsAndPlayNowPlaysItOnTheLounge()
        {
            Show(Album("So What", "Freddie Freeloader"));
            var playlist = iApp.Playlist("Lounge");
            // The album's header row comes first: the third row's menu is Freddie Freeloader's.
            iApp.Tap("#ImageViewMenu:2");
            iApp.Tap("Play Now");
            // The device's index is zero-based, so 1 is Freddie Freeloader, the second track.
            iApp.WaitForDevice("Lounge", _ => playlist.InfoCurrentIndex.Value == 1 && playlist.TransportState.Value == "Playing");
        }

        private bool ShownSelected(string aTitle)
        {
            var title = iApp.Shown(aTitle);
            // The row shows it is selected through the Activated state of the title's parent view,
            // which is read on the main thread.
            return iApp.OnMain(() => ((Android.Views.View)title.Parent).Activated);
        }

        [Fact]
        public void InEditModeATappedRowShowsItIsSelectedAndASecondTapClearsIt()
        {
            Show(Album("So What", "Freddie Freeloader"));
            Edit();
            iApp.Tap("Freddie Freeloader");
            iApp.Eventually(() => ShownSelected("Freddie Freeloader") && !ShownSelected("So What:1"));
            iApp.Tap("Freddie Freeloader");
            iApp.Eventually(() => !ShownSelected("Freddie Freeloader"));
            Done();
        }

        [Fact]
        public void EachRowShowsItsItemsArtworkAndARowWithoutArtworkThePlaceholder()
        {
            // The house's image of Kind of Blue is 72 pixels square; the placeholder is a drawable of the app's resources.
            Show(iApp.Track("So What", null, (iApp.Tags.Audio.Artwork, "http://127.0.0.1/art/kob.png")), iApp.Track("Moment's Notice"));
            ImageView Artwork(string aTitle)
            {
                var title = iApp.Shown(aTitle);
                // The artwork view is looked up inside the row that holds the title, so each row
                // is checked on its own.
                return iApp.OnMain(() => ((View)title.Parent).FindViewById<ImageView>(bravarex.Resource.Id.DatumItemArtwork));
            }
            var (artwork, none) = (Artwork("So What"), Artwork("Moment's Notice"));
            iApp.WaitFor(() => artwork.Drawable is BitmapDrawable image && image.Bitmap.Width == 72);
            // The placeholder counts once some drawable is set that is not a bitmap, which tells
            // it apart from a served image.
            iApp.WaitFor(() => none.Drawable is { } placeholder && placeholder is not BitmapDrawable);
        }

        [Fact]
        public void PlayWithAnEmptyQueueLeavesTheLoungeStopped()
        {
            // With no tracks, the Lounge's queue is emptied and Show waits for a list with no
            // titles.
            Show();
            // Selecting the Playlist source makes Play act on the empty playlist rather than on
            // whatever source was selected before.
            iApp.Device("Lounge", r => { r.Sources.Value.First(s => s.Name == "Playlist").Select(); return true; });
            var playlist = iApp.Playlist("Lounge");
            iApp.Tap("#btnPlayPauseStop");
            iApp.Settle();
            Assert.Equal("Stopped", iApp.Device("Lounge", _ => playlist.TransportState.Value));
        }

        [Fact]
        public void AQueuedQobuzTrackCanBeFavourited()
        {
            var credentials = new TaskCompletionSource<ICredentialsSubscription>();
            iApp.Device("Lounge", r => r.Groups.Value.First().CredentialsService.Value.Value).Create("qobuz.com", credentials.SetResult);
            Assert.True(credentials.Task.Wait(TimeSpan.FromSeconds(5)), "timed out");
            var qobuz = (ICredentialsServiceSubscription)credentials.Task.Result;
            Assert.True(qobuz.Set("listener@example.org", "harbour-lights").Wait(TimeSpan.FromSeconds(5)), "timed out");
            try
            {
                // As the app writes a Qobuz track: its play uri and the track's id. Once signed in, the app has read the
                // user's favourites (among them track 30007); a favourite made while it reads would show only at the next read.
                IMediaMetadata QobuzTrack(string aTitle, string aId) => iApp.Track(aTitle, "qobuz://track?version=2&trackId=" + aId, (iApp.Tags.Browse.Id, aId));
                iApp.Eventually(() => iApp.IoC.Resolve<IMediaEndpointFavouritesManager>().IsFavourited(QobuzTrack("Kite Season", "30007")));
                Show(QobuzTrack("Night Shift", "30004"));
                Edit();
                iApp.Tap("Night Shift");
                // The button's label counts the marked items, so "(1)" confirms Night Shift is the
                // only one.
                iApp.Shown("Favourite (1)", 20);
                iApp.Tap("#cta_favourite");
                iApp.Shown("Unfavourite (1)", 20);
                iApp.Tap("#cta_favourite");
                iApp.Shown("Favourite (1)", 20);
                Done();
            }
            finally
            {
                // The finally block signs Qobuz out on the Lounge's device even when an assertion
                // fails, so later tests find no user signed in.
                Assert.True(qobuz.Clear().Wait(TimeSpan.FromSeconds(5)), "timed out");
            }
        }
    }
}
