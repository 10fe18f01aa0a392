// Now Playing of the started app as the user opens it: a tap on the mini player while the current room plays a track, and the
// information page its discover button opens.
using Android.Graphics.Drawables;
using Android.Widget;
using bravarex.Core.Common.ViewModels;
using CyreTro.Os.App;
using Xunit;

namespace Tests.App005
{
    [Collection("App")]
    public class NowPlayingViewTests
    {
        private readonly AppFixture iApp;

        public NowPlayingViewTests(AppFixture aApp) { iApp = aApp; }

        // Now Playing opened from the mini player once another control point has started the Lounge playing the first track.
        private void Open(params IMediaMetadata[] aTracks)
        {
            iApp.Home("Queue");
            iApp.Select("Lounge");
            iApp.FillWith("Lounge", aTracks);
            var playlist = iApp.Playlist("Lounge");
            iApp.IoC.Resolve<IWatchableThread>().Execute(() => playlist.Play());
            var title = (TextView)iApp.Shown("#titleLabel");
            iApp.WaitFor(() => title.Text == aTracks[0][iApp.Tags.Audio.Title].Value);
            iApp.Tap("#titleLabel");
        }

        [Fact]
        public void ATapOnTheMiniPlayerOpensNowPlayingOfTheTrackPlaying()
        {
            Open(iApp.Track("Blue Train"), iApp.Track("Moment's Notice"));
            var fullscreenTitle = (TextView)iApp.Shown("#label_track_title");
            Assert.Equal("Blue Train", iApp.OnMain(() => fullscreenTitle.Text));
            iApp.Back();
            iApp.Gone("#label_track_title");
        }

        [Fact]
        public void NowPlayingAndTheFullScreenPageShowTheServedImageOfThePlayingAlbum()
        {
            // The house's images: Kind of Blue's is 72 pixels square, Blue Train's 64.
            Open(iApp.Track("So What", null, (iApp.Tags.Audio.Artwork, "http://127.0.0.1/art/kob.png")),
                iApp.Track("Blue Train", null, (iApp.Tags.Audio.Artwork, "http://127.0.0.1/art/bluetrain.png")));
            bool ShowsTheAlbumsImage(ImageView aView) => aView.Drawable is BitmapDrawable image && image.Bitmap.Width == 72;
            var artwork = (ImageView)iApp.Shown("#artwork");
            iApp.WaitFor(() => ShowsTheAlbumsImage(artwork));
            iApp.Tap("#artwork");
            var fullscreen = (ImageView)iApp.Shown("#FullscreenArtwork_Image");
            iApp.WaitFor(() => ShowsTheAlbumsImage(fullscreen));
        }

        [Fact]
        public void ShuffleOnIsDrawnInAnotherColourThanShuffleOff()
        {
            Open(iApp.Track("Blue Train"), iApp.Track("Moment's Notice"));
            var shuffle = (ImageButton)iApp.Shown("#button_shuffle");
            var before = iApp.OnMain(() => shuffle.ImageTintList.DefaultColor);
            iApp.Tap("#button_shuffle");
            iApp.WaitFor(() => shuffle.ImageTintList.DefaultColor != before);
            iApp.Tap("#button_shuffle");
            iApp.WaitFor(() => shuffle.ImageTintList.DefaultColor == before);
        }

        [Fact]
        public void TheInformationOfALibraryTrackIsNotLeftLoading()
        {
            Open(iApp.Track("Blue Train"), iApp.Track("Moment's Notice"));
            iApp.Tap("#button_discover");
            iApp.Shown("#InformationItemText");
            // The library's track names no service, so there are no further details to load.
            var page = iApp.OnMain(() => new BrowseTests(iApp).Page<InformationViewModel>());
            Assert.False(iApp.OnMain(() => page.FetchingFurtherInformation));
            iApp.Back();
            iApp.Gone("#InformationItemText");
        }
    }
}
