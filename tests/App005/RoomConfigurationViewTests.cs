// A room's configuration pages in the started app, through the room's actions: its sources' names and visibility, and
// its name, down to the simulated device's settings.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.Views;
using Android.Widget;
using bravarex.Core.Common;
using CyreTro.Os.App;
using Xunit;

namespace Tests.App005
{
    [Collection("App")]
    public class RoomConfigurationViewTests
    {
        private readonly AppFixture iApp;

        public RoomConfigurationViewTests(AppFixture aApp) { iApp = aApp; }

        // A setting of the room's simulated device, through its configuration service.
        private IProxyConfigApp Config(string aRoom)
        {
            var proxy = new TaskCompletionSource<IProxyConfigApp>();
            iApp.Device(aRoom, r => (IDevice)r).Create<IProxyConfigApp>(proxy.SetResult, CancellationToken.None);
            Assert.True(proxy.Task.Wait(TimeSpan.FromSeconds(5)), "timed out");
            return proxy.Task.Result;
        }

        // Whether the app's rooms hold the room, read on the network thread.
        private bool Present(string aRoom)
        {
            var found = false;
            iApp.IoC.Resolve<IWatchableThread>().Execute(() => found = iApp.IoC.Resolve<IStandardRoomCache>().RoomsAllList.Values.Any(r => r.Name == aRoom));
            return found;
        }

        private static string Setting(IProxyConfigApp aConfig, string aKey) => aConfig.TryGetValue(aKey).Result.Item2;

        // Opens a room's action from its row in the Rooms tab.
        private void RoomAction(string aRoom, string aAction)
        {
            iApp.Home("Rooms");
            iApp.WaitFor(() => iApp.House.RoomList.Count == 2);
            iApp.RoomActions(aRoom);
            iApp.Tap(aAction);
        }

        // Waits for a field of the page to hold the device's value: the page fills its fields as it reads the device, over what was typed.
        private void Filled(string aField, string aValue) => iApp.Eventually(() => (iApp.Find(aField) as TextView)?.Text == aValue);

        // Closes the room's actions once the page saved has closed.
        private void CloseRoomActions()
        {
            iApp.Gone("#configuration_save_button");
            iApp.Shown("System Info");
            iApp.Tap("#dialogCloseButton");
            iApp.Gone("System Info");
        }

        // The titles of a room's pin slots on its simulated device ("" for an empty slot).
        private string[] Pins(string aRoom)
        {
            var proxy = new TaskCompletionSource<IProxyPins>();
            iApp.Device(aRoom, r => (IDevice)r).Create<IProxyPins>(proxy.SetResult, CancellationToken.None);
            Assert.True(proxy.Task.Wait(TimeSpan.FromSeconds(5)), "timed out");
            var read = new TaskCompletionSource<string[]>();
            iApp.IoC.Resolve<IWatchableThread>().Execute(() => proxy.Task.Result.Snapshot.Value.Read(0, proxy.Task.Result.Snapshot.Value.Total, CancellationToken.None,
                f => read.SetResult(f.Data.Select(p => p?[iApp.Tags.Audio.Title].Value ?? "").ToArray())));
            Assert.True(read.Task.Wait(TimeSpan.FromSeconds(5)), "timed out");
            return read.Task.Result;
        }

        // The last view showing the text: in the top dialog when one shows it.
        private string Last(string aText) => aText + ":" + (iApp.Texts().Count(t => t == aText) - 1);

        // The finger of a drag lifted over the selected view (the host's drag and drop); what the slot there answered.
        private bool Drop(string aSelector)
        {
            var view = iApp.Shown(aSelector);
            return iApp.OnMain(() => (bool)typeof(View).GetMethod("Drop", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { view }));
        }

        [Fact]
        public void ALoungePinIsMovedByALongPressAndADropOnAnotherSlot()
        {
            RoomAction("Lounge", "Configure Pins");
            iApp.Shown("#Delete");
            iApp.LongTap(Last("Morning Jazz"));
            Assert.True(Drop(Last("6")));
            iApp.Eventually(() => Pins("Lounge")[0] == "" && Pins("Lounge")[5] == "Morning Jazz");
            iApp.Eventually(() => string.Join("|", iApp.Texts()).Contains("1|Unassigned"));
            // A drop on the slot it came from changes nothing.
            iApp.LongTap(Last("Morning Jazz"));
            Assert.False(Drop(Last("Morning Jazz")));
            Assert.Equal("Morning Jazz", Pins("Lounge")[5]);
            iApp.LongTap(Last("Morning Jazz"));
            Assert.True(Drop(Last("1")));
            iApp.Eventually(() => Pins("Lounge")[0] == "Morning Jazz" && Pins("Lounge")[5] == "");
            iApp.Back();
            CloseRoomActions();
        }

        [Fact]
        public void TheLoungesHdmi1IsRenamedAndHidden()
        {
            iApp.Eventually(() => Present("Lounge"));
            var config = Config("Lounge");
            RoomAction("Lounge", "Configure Sources");
            var visible = (Switch)iApp.Shown("#configuration_source_visible");
            Filled("#configuration_source_name", "HDMI 1");
            iApp.WaitFor(() => visible.Checked);
            iApp.Type("#configuration_source_name", "Television");
            iApp.Tap("#configuration_source_visible");
            iApp.Tap("#configuration_save_button");
            iApp.Eventually(() => Setting(config, "Source.HDMI 1.Name") == "Television" && Setting(config, "Source.HDMI 1.Visible") == "0");
            CloseRoomActions();
            iApp.Select("Lounge");
            iApp.Shown("All of this room's sources are hidden");
            Assert.DoesNotContain(iApp.Texts(), t => t == "HDMI 1" || t == "Television");
            Assert.True(Task.WhenAll(config.SetValue("Source.HDMI 1.Name", "HDMI 1"), config.SetValue("Source.HDMI 1.Visible", "1")).Wait(TimeSpan.FromSeconds(5)));
            iApp.Shown("HDMI 1");
        }

        [Fact]
        public void TheKitchensAnalog1IsRenamedOnItsDeviceButNotToAnEmptyName()
        {
            iApp.Eventually(() => Present("Kitchen"));
            var config = Config("Kitchen");
            RoomAction("Kitchen", "Configure Sources");
            Filled("#configuration_source_name", "Analog 1");
            var name = (EditText)iApp.Shown("#configuration_source_name");
            var save = iApp.Shown("#configuration_save_button");
            iApp.Type("#configuration_source_name", "Turntable");
            iApp.WaitFor(() => save.Enabled);
            iApp.Type("#configuration_source_name", "");
            iApp.WaitFor(() => !save.Enabled && name.Error != null);
            iApp.Type("#configuration_source_name", "Turntable");
            iApp.WaitFor(() => save.Enabled);
            iApp.Tap("#configuration_save_button");
            iApp.Eventually(() => Setting(config, "Source.Analog 1.Name") == "Turntable");
            CloseRoomActions();
            iApp.Select("Kitchen");
            iApp.Shown("Turntable");
            Assert.True(config.SetValue("Source.Analog 1.Name", "Analog 1").Wait(TimeSpan.FromSeconds(5)));
            iApp.Shown("Analog 1");
        }

        [Fact]
        public void AFactoryResetFromSystemInfoBringsTheKitchenBackUnderItsOwnSettings()
        {
            var config = Config("Kitchen");
            Assert.True(config.SetValue("Product.Room", "Pantry").Wait(TimeSpan.FromSeconds(5)));
            iApp.Eventually(() => Present("Pantry"));
            RoomAction("Pantry", "System Info");
            // Five taps acknowledge the reset, the sixth asks for it.
            for (var i = 0; i <= 5; i++)
            {
                iApp.Tap("#RoomSystemInfo_FactoryResetButton");
            }
            iApp.Shown("Kitchen", 30);
            Assert.Equal("Kitchen", Setting(config, "Product.Room"));
            iApp.WaitFor(() => iApp.House.RoomList.Count == 2);
        }

        [Fact]
        public void TheLoungeIsRenamedOnItsDeviceAndComesBackUnderItsNewName()
        {
            var config = Config("Lounge");
            RoomAction("Lounge", "Rename Room");
            Filled("#configuration_room_name", "Lounge");
            // An empty name is refused: Save is off, and the field says what a name takes.
            var name = (EditText)iApp.Shown("#configuration_room_name");
            var save = iApp.Shown("#configuration_save_button");
            iApp.Type("#configuration_room_name", "");
            iApp.WaitFor(() => !save.Enabled && name.Error != null);
            iApp.Type("#configuration_room_name", "Den");
            iApp.WaitFor(() => save.Enabled && name.Error == null);
            iApp.Tap("#configuration_save_button");
            iApp.Shown("Den", 30);
            Assert.Equal("Den", Setting(config, "Product.Room"));
            CloseRoomActions();
            Assert.True(config.SetValue("Product.Room", "Lounge").Wait(TimeSpan.FromSeconds(5)));
            iApp.Eventually(() => Present("Lounge"));
            iApp.WaitFor(() => iApp.House.RoomList.Count == 2);
            iApp.Select("Lounge");
        }
    }
}
