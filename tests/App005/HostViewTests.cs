// Jobs of the started app that rest on how the Android host treats views: a tap on a queue row under the queue's header,
// rows that are fragments of a layout, and a switch tapped (a sign-in page in a web view: MoreViewTests).
using Android.Views;
using Android.Widget;
using Xunit;

namespace Tests.App005
{
    [Collection("App")]
    public class HostViewTests
    {
        private readonly AppFixture iApp;

        public HostViewTests(AppFixture aApp) { iApp = aApp; }

        [Fact]
        public void ATapOnTheSecondQueueRowPlaysThatRow()
        {
            iApp.Select("Lounge");
            iApp.Fill("Lounge", "Lazy Bird", "Locomotion");
            var playlist = iApp.Playlist("Lounge");
            iApp.Home("Queue");
            iApp.Tap("Locomotion");
            iApp.WaitForDevice("Lounge", _ => playlist.InfoCurrentIndex.Value == 1 && playlist.TransportState.Value == "Playing");
        }

        [Fact]
        public void TheApplicationSettingsRowsShowTheirTitlesAndValues()
        {
            iApp.Home("More");
            iApp.Tap("Application Settings");
            var title = iApp.Shown(iApp.Activity.GetString(bravarex.Resource.String.general_playModePreference));
            var value = iApp.OnMain(() => ((View)title.Parent).FindViewById<TextView>(bravarex.Resource.Id.label_settings_item_option).Text);
            iApp.Back();
            Assert.False(string.IsNullOrEmpty(value));
        }

        [Fact]
        public void APrivacySwitchChangesWhenTapped()
        {
            iApp.Home("More");
            iApp.Tap("Privacy Settings");
            var analytics = (Switch)iApp.Shown("#switch_analytics");
            var was = iApp.OnMain(() => analytics.Checked);
            iApp.Tap("#switch_analytics");
            iApp.Back();
            iApp.Tap("Privacy Settings");
            analytics = (Switch)iApp.Shown("#switch_analytics");
            iApp.WaitFor(() => analytics.Checked == !was);
            iApp.Tap("#switch_analytics");
            iApp.Back();
        }
    }
}
