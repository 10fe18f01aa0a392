// Now Playing of the started app as the user opens it: a tap on the mini player while the current room plays a track.
using Android.Widget;
using CyreTro.Os.App;
using Xunit;

namespace Tests.App005
{
    [Collection("App")]
    public class NowPlayingViewTests
    {
        private readonly AppFixture iApp;

        public NowPlayingViewTests(AppFixture aApp) { iApp = aApp; }

        [Fact]
        public void ATapOnTheMiniPlayerOpensNowPlayingOfTheTrackPlaying()
        {
            iApp.Home("Queue");
            iApp.Select("Lounge");
            iApp.Fill("Lounge", "Blue Train", "Moment's Notice");
            // Another control point starts the room playing.
            var playlist = iApp.Playlist("Lounge");
            iApp.IoC.Resolve<IWatchableThread>().Execute(() => playlist.Play());
            var title = (TextView)iApp.Shown("#titleLabel");
            iApp.WaitFor(() => title.Text == "Blue Train");

            iApp.Tap("#titleLabel");
            var fullscreenTitle = (TextView)iApp.Shown("#label_track_title");
            Assert.Equal("Blue Train", iApp.OnMain(() => fullscreenTitle.Text));
            iApp.Back();
            iApp.Gone("#label_track_title");
        }
    }
}
