// The Rooms tab's pages as the user opens them: the selected room's sources, pins and grouped rooms, the volume page,
// grouping, system info, pins (pinned, played, deleted) and the artwork full screen, down to the simulated devices.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Widget;
using CyreTro.Os.App;
using Xunit;

namespace Tests.App005
{
    /// <summary>
    /// Drives the started app's Rooms and Browse tabs through the AppFixture that xUnit passes in,
    /// and checks what each tap does on the simulated devices, read back with iApp.Device and
    /// WaitForDevice. Each test begins with Start, which opens a tab, selects the Lounge and waits
    /// for its volume button to be enabled, so the test can rely on the Lounge being current.
    /// Several tests undo what they changed on a device: a pin deleted or written back, a group
    /// ungrouped, Playlist reselected, the Lounge woken. Views are found by selector or by text,
    /// and Last picks the last of several views that show the same text. The "App" collection
    /// attribute groups these tests with the other classes in that xUnit collection.
    /// </summary>
    [Collection("App")]
    public class RoomsViewTests
    {
        private readonly AppFixture iApp;

        public RoomsViewTests(AppFixture aApp) { iApp = aApp; }

        /// <summary>No dialog open, the tab chosen, the Lounge current.</summary>
        private void Start(string aTab)
        {
            iApp.Home(aTab);
            iApp.Select("Lounge");
            // The room's controls are enabled once it has reported its state.
            Enabled("#volumeButton");
        }

        private void Go(string aSelector) => iApp.Tap(aSelector);

        private void Back() => iApp.Back();

        /// <summary>Reads the room's own volume controller on its simulated device.</summary>
        private T Own<T>(string aRoom, Func<IVolumeController, T> aRead) => iApp.Device(aRoom, r =>
        {
            // The provider is disposed as soon as the lambda returns, so aRead must take what it
            // needs from the controller before then. A lazy result read later would outlive the
            // provider.
            using var zone = r.CreateZoneVolumeControllerProvider();
            // Asks for the controller of the room's own id. In the grouped test, the Lounge and
            // the Kitchen each show their own volume.
            return aRead(zone.VolumeControllerForRoom(r.Id));
        });

        /// <summary>
        /// The volume is unsigned, so going below zero would wrap. The volume test only compares it
        /// with before + 1 and with before.
        /// </summary>
        private uint Volume(string aRoom) => Own(aRoom, c => c.Volume.Value);

        /// <summary>The last view showing the text: in the top dialog when one shows it.</summary>
        private string Last(string aText) => aText + ":" + (iApp.Texts().Count(t => t == aText) - 1);

        /// <summary>Waits until the selected view is shown and enabled (a room's controls are enabled once it reports its state).</summary>
        private void Enabled(string aSelector)
        {
            var view = iApp.Shown(aSelector);
            iApp.WaitFor(() => view.Enabled);
        }

        private string Text(string aSelector)
        {
            var view = (TextView)iApp.Shown(aSelector);
            // Views are read through OnMain, because Android views are touched on the UI thread.
            return iApp.OnMain(() => view.Text);
        }

        /// <summary>
        /// Only views with the Title id are counted, so a source row or a dialog entry showing the
        /// same text does not make this true.
        /// </summary>
        private bool LoungePagePins(string aTitle) => iApp.Views().OfType<TextView>().Any(t => t.Id == bravarex.Resource.Id.Title && t.Text == aTitle);

        [Fact]
        public void TheLoungePageListsItsSourcesAndPinsAndATapOnASourceSelectsIt()
        {
            Start("Rooms");
            // The header is polled, because it takes the room's name only once the page has been
            // filled.
            iApp.Eventually(() => Text("#RoomsSelected_SourcesHeader") == "Lounge Sources");
            iApp.Shown("Morning Jazz");
            Go("HDMI 1");
            iApp.WaitForDevice("Lounge", r => r.Source.Value.Name == "HDMI 1");
            // Reselects Playlist on the device, so the tests that follow find the Lounge away from
            // HDMI 1.
            iApp.Device("Lounge", r => { r.Sources.Value.First(s => s.Name == "Playlist").Select(); return true; });
        }

        [Fact]
        public void TheVolumePageRaisesLowersAndMutesTheLounge()
        {
            Start("Rooms");
            // Read before any tap, so each increment and decrement can be checked as one step from
            // this value.
            var before = Volume("Lounge");
            Go("#volumeButton");
            iApp.Tap("#VolumeZoneIncrement");
            iApp.Eventually(() => Volume("Lounge") == before + 1);
            iApp.Tap("#VolumeZoneDecrement");
            iApp.Eventually(() => Volume("Lounge") == before);
            iApp.Tap("#VolumeZoneMute");
            // Mute is first confirmed on the device; the page's Muted label is then expected to
            // follow it.
            iApp.Eventually(() => Own("Lounge", c => c.Mute.Value));
            iApp.Shown("Muted");
            iApp.Tap("#VolumeZoneMute");
            iApp.Eventually(() => !Own("Lounge", c => c.Mute.Value));
            iApp.Gone("Muted");
            Back();
            iApp.Gone("#VolumeZoneIncrement");
        }

        [Fact]
        public void GroupWithJoinsKitchenToTheLoungeWithItsOwnVolumeAndUngroupFreesIt()
        {
            Start("Rooms");
            iApp.RoomActions("Lounge");
            Go("Group With");
            // The room row the dialog lists for the Lounge; the wait on the Lounge's listeners
            // shows that it is the Kitchen.
            iApp.Tap("#RoomConfiguree_RoomName");
            Go("#RoomConfiguration_ConfigureButton");
            iApp.WaitForDevice("Lounge", r => r.ZoneSender.Value.Listeners.Values.Any(l => l.Name == "Kitchen"));
            iApp.Gone("#RoomConfiguration_ConfigureButton");

            Go("#volumeButton");
            // Each room's name is followed by its volume as read from the devices. For example,
            // volumes 20 and 15 give "Lounge|20|Kitchen|15", which must appear within the page's
            // joined texts.
            var zone = $"Lounge|{Volume("Lounge")}|Kitchen|{Volume("Kitchen")}";
            iApp.Eventually(() => string.Join("|", iApp.Texts()).Contains(zone));
            Back();
            iApp.Gone("#VolumeZoneIncrement");

            iApp.RoomActions("Lounge");
            Go("Configure Group");
            iApp.Tap("#RoomConfiguree_RoomName");
            Go("Ungroup");
            // Ungrouping is checked from both sides: the Lounge lists no listeners, and the
            // Kitchen's receiver names no sender.
            iApp.WaitForDevice("Lounge", r => !r.ZoneSender.Value.Listeners.Values.Any());
            iApp.WaitForDevice("Kitchen", r => r.ZoneReceiver.Value.ZoneSender == null);
            iApp.Gone("#RoomConfiguration_ConfigureButton");
        }

        [Fact]
        public void SystemInfoShowsTheLoungesModelMacAndSoftwareVersion()
        {
            Start("Rooms");
            iApp.RoomActions("Lounge");
            Go("System Info");
            // The MAC field is polled first, because the page fills in only once the device
            // answers. The three fields are then compared in one go.
            iApp.Eventually(() => Text("#RoomSystemInfo_MacAddress") == "00:26:0f:00:00:01");
            // The version the Lounge runs (More's system updates may have updated it).
            Assert.Equal(new[] { "Klimax DSM", "00:26:0f:00:00:01", iApp.Volkano("sim-lounge", d => d.ProxyVolkano.SoftwareVersion) },
                new[] { "#RoomSystemInfo_ModelName", "#RoomSystemInfo_MacAddress", "#RoomSystemInfo_SoftwareVersion" }.Select(Text));
            Back();
            iApp.Gone("#RoomSystemInfo_MacAddress");
        }

        [Fact]
        public void ARadioPresetPinnedToTheLoungePlaysFromItsPageAndIsDeleted()
        {
            Start("Browse");
            Go("Radio");
            iApp.Shown("Classic Radio");
            // The second station's action button; #Title:1 then picks the second entry of the pin
            // chooser that opens.
            Go("#action_button:1");
            Go("#Title:1");
            iApp.Gone("Unassigned");
            Back();
            iApp.Gone("#action_button");

            iApp.Tab("Rooms");
            iApp.Eventually(() => LoungePagePins("Classic Radio"));
            Go("Classic Radio");
            // The notice waits its turn behind those the earlier tests left queued, each shown for its while.
            iApp.Shown("Playing \"Classic Radio\"", 150);
            iApp.WaitForDevice("Lounge", r =>
            {
                using var info = r.CreateInfoController();
                // Null metadata or a missing title tag gives null here, so the wait simply
                // continues.
                return info.Metadata.Value.Metadata?[iApp.Tags.Audio.Title]?.Value == "Classic Radio";
            });

            iApp.RoomActions("Lounge");
            Go("Configure Pins");
            iApp.Shown("#Delete");
            // When the Lounge page and the pins dialog both show "Classic Radio", the count is 2,
            // so Last gives "Classic Radio:1", which is the dialog's entry.
            iApp.Tap(Last("Classic Radio"));
            iApp.Tap("#Delete");
            iApp.Eventually(() => !LoungePagePins("Classic Radio"));
            Back();
            iApp.Gone("#Delete");
        }

        [Fact]
        public void APresetPinnedOntoAnOccupiedSlotIsReplacedOnceTheUserSaysSo()
        {
            Start("Browse");
            Go("Radio");
            iApp.Shown("Classic Radio");
            Go("#action_button:1");
            iApp.Shown("Choose a Pin");
            Go("Morning Jazz");
            // Pinning onto the slot that Morning Jazz occupies asks first; only Replace overwrites
            // it.
            iApp.Shown("Replace \"Morning Jazz\" with \"Classic Radio\"?");
            Go("Replace");
            iApp.Gone("Choose a Pin");
            Back();
            iApp.Gone("#action_button");
            iApp.Tab("Rooms");
            iApp.Eventually(() => LoungePagePins("Classic Radio") && !LoungePagePins("Morning Jazz"));

            // The Lounge's first pin as house.json has it.
            var pins = new TaskCompletionSource<IProxyPins>();
            iApp.Device("Lounge", r => (IDevice)r).Create<IProxyPins>(pins.SetResult, CancellationToken.None);
            Assert.True(pins.Task.Wait(TimeSpan.FromSeconds(5)));
            // Writes slot 0 back on the network thread with Morning Jazz's values, undoing the
            // replacement without going through the UI.
            iApp.IoC.Resolve<IWatchableThread>().Execute(() => pins.Task.Result.Set(0, "tunein", "station", "http://127.0.0.1/radio/jazz", "Morning Jazz", null, false, "http://127.0.0.1/art/jazz.png"));
            iApp.Eventually(() => LoungePagePins("Morning Jazz"));
        }

        [Fact]
        public void SelectingTheKitchenAfterTheLoungeShowsItsOwnSourcesAndPinsWithTheirState()
        {
            Start("Rooms");
            iApp.Shown("HDMI 1");
            Go("Kitchen");
            iApp.Shown("Analog 1");
            // The Kitchen takes no pins, so its page shows this notice where a pin list would be.
            iApp.Shown("This room doesn't take pins");
            iApp.Gone("HDMI 1");
        }

        [Fact]
        public void GroupWithFromTheKitchenOffersNothingToGroupAsItCantSend()
        {
            Start("Rooms");
            iApp.RoomActions("Kitchen");
            Go("Group With");
            var configure = iApp.Shown("#RoomConfiguration_ConfigureButton");
            // Configure stays disabled and no room rows are listed, because the Kitchen cannot
            // send to a group.
            Assert.False(iApp.OnMain(() => configure.Enabled));
            iApp.Gone("#RoomConfiguree_RoomName");
            Go("#dialogCloseButton");
            iApp.Gone("#RoomConfiguration_ConfigureButton");
        }

        [Fact]
        public void ViewAllRoomsListsBothRoomsAndPutsThemAllIntoStandby()
        {
            Start("Rooms");
            // The Kitchen is woken first, so that its standby afterwards can only come from the
            // button.
            iApp.Device("Kitchen", r => { r.SetStandby(false); return true; });
            Go("View All Rooms");
            iApp.Shown("Put All Rooms into Standby");
            // The names are compared in order: Kitchen, then Lounge.
            iApp.Eventually(() => iApp.Views().OfType<TextView>().Where(t => t.Id == bravarex.Resource.Id.CellRoom_RoomName).Select(t => t.Text).SequenceEqual(new[] { "Kitchen", "Lounge" }));
            Go("Put All Rooms into Standby");
            iApp.WaitForDevice("Lounge", r => r.Standby.Value == EStandby.eOn);
            iApp.WaitForDevice("Kitchen", r => r.Standby.Value == EStandby.eOn);
            // Only the Lounge is woken again; the Kitchen is left in standby.
            iApp.Device("Lounge", r => { r.SetStandby(false); return true; });
            Back();
            iApp.Gone("Put All Rooms into Standby");
        }

        [Fact]
        public void ATapOnTheArtworkOpensItFullScreenAndATapClosesIt()
        {
            Start("Browse");
            Go("Radio");
            Go("Jazz FM");
            var title = (TextView)iApp.Shown("#titleLabel");
            // Waits until the now-playing title is the station that was tapped before the title
            // and then the artwork are opened.
            iApp.WaitFor(() => title.Text == "Jazz FM");
            Go("#titleLabel");
            Go("#artwork");
            Go("#FullscreenArtwork_Image");
            iApp.Gone("#FullscreenArtwork_Image");
            Back();
            iApp.Gone("#artwork");
            Back();
            iApp.Gone("#action_button");
        }

        [Fact]
        public void ASourcePinnedByALongPressSelectsItsSourceWhenPlayedFromTheRoomsPage()
        {
            Start("Rooms");
            // The Lounge is moved to Playlist first, so that playing the pin shows up as a change
            // to HDMI 1.
            iApp.Device("Lounge", r => { r.Sources.Value.First(s => s.Name == "Playlist").Select(); return true; });
            // A source can be pinned once the room's pins are read.
            iApp.Shown("Morning Jazz");
            // A long press on the HDMI 1 source row opens the pin chooser, and its Unassigned slot
            // takes the source.
            iApp.LongTap("HDMI 1");
            Go("Unassigned");
            iApp.Gone("Choose a Pin");
            iApp.Eventually(() => LoungePagePins("HDMI 1"));
            // Last taps the pin rather than the source row, which also shows "HDMI 1".
            Go(Last("HDMI 1"));
            iApp.WaitForDevice("Lounge", r => r.Source.Value.Name == "HDMI 1");

            iApp.RoomActions("Lounge");
            Go("Configure Pins");
            iApp.Tap(Last("HDMI 1"));
            iApp.Tap("#Delete");
            iApp.Eventually(() => !LoungePagePins("HDMI 1"));
            Back();
            iApp.Gone("#Delete");
            // Reselects Playlist, so the tests that follow find the Lounge away from HDMI 1.
            iApp.Device("Lounge", r => { r.Sources.Value.First(s => s.Name == "Playlist").Select(); return true; });
        }
    }
}
