// The Rooms tab of the started app: the house's rooms, the current room and the room's actions, down to the simulated devices.
using System.Linq;
using System.Reflection;
using System.Threading;
using bravarex.Core;
using bravarex.Core.Common;
using bravarex.Core.Common.Volume;
using bravarex.Core.House.ViewModels;
using CyreTro.Os.App;
using Xunit;

namespace Tests.App005
{
    /// <summary>
    /// The tests share the started app, so each one leaves its room as it found it: standby is
    /// toggled back and the volume is stepped up and then down again.
    /// </summary>
    [Collection("App")]
    public class RoomsTests
    {
        private readonly AppFixture iApp;

        public RoomsTests(AppFixture aApp) { iApp = aApp; }

        [Fact]
        public void TheHouseListsTheRoomsAndSelectingOneMakesItCurrent()
        {
            // The names are sorted because the house's order of rooms is not what is being tested.
            Assert.Equal(new[] { "Kitchen", "Lounge" }, iApp.OnMain(() => iApp.House.RoomList.Select(r => r.RoomName).OrderBy(n => n).ToArray()));
            iApp.Select("Kitchen");
            iApp.Select("Lounge");
            Assert.False(iApp.Room("Kitchen").IsSelected);
            // After Lounge is selected, Kitchen is no longer selected and the pins header takes
            // the current room's name.
            Assert.Equal("Lounge Pins", iApp.OnMain(() => iApp.House.PinsHeaderText));
        }

        [Fact]
        public void ARoomsPageMadeBeforeTheAppThreadHasSetTheRoomListListsTheRooms()
        {
            // As at a cold start: the room cache's list is set by work still queued on the app thread when the page is made.
            var thread = iApp.IoC.Resolve<IWatchableThread>();
            // The app's private house field is read by reflection so that a new cache can
            // subscribe to the very house the app uses.
            var house = (IStandardHouse)typeof(bravarex.Core.App).GetField("house", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(iApp.IoC.Resolve<IBravarex>());
            var cache = new StandardRoomCache(thread);
            // The subscription is queued behind a 300 ms sleep, so the page below is made while
            // the cache still lists no rooms; the wait at 557 then needs the page to pick up the
            // list that arrives later.
            thread.Schedule(() => { Thread.Sleep(300); cache.SubscribeToHouse(house); });
            var page = iApp.OnMain(() => new HouseViewModel(stdRoomCache: cache));
            iApp.WaitFor(() => page.RoomList.Count == 2);
            iApp.OnMain(page.Dispose);
            // The cache is disposed on the app thread, the thread it was created with.
            thread.Execute(cache.Dispose);
        }

        [Fact]
        public void StandbyARoomAndBringItBack()
        {
            var lounge = iApp.Room("Lounge");
            iApp.WaitFor(() => lounge.Standby == EStandby.eOff);
            iApp.OnMain(() => lounge.CommandToggleStandby.Execute());
            iApp.WaitForDevice("Lounge", r => r.Standby.Value == EStandby.eOn);
            iApp.WaitFor(() => lounge.Standby == EStandby.eOn);
            iApp.OnMain(() => lounge.CommandToggleStandby.Execute());
            iApp.WaitForDevice("Lounge", r => r.Standby.Value == EStandby.eOff);
        }

        [Fact]
        public void VolumeUpAndDownReachTheDevice()
        {
            iApp.Select("Lounge");
            var volume = iApp.OnMain(() =>
            {
                var page = new VolumeViewModel();
                page.Prepare(new VolumeViewModelParams("Rooms", "volume", false));
                return page;
            });
            iApp.WaitFor(() => volume.SelectedVolumeController?.HasVolume == true);
            var controller = iApp.OnMain(() => volume.SelectedVolumeController);
            // The starting volume is read from the device, and the controller must show that same
            // value before the step, so that +1 is measured from a known start.
            var before = iApp.Device("Lounge", Volume);
            iApp.WaitFor(() => controller.Volume == before);
            iApp.OnMain(() => controller.CommandRoomVolumeInc.Execute());
            iApp.WaitForDevice("Lounge", r => Volume(r) == before + 1);
            iApp.WaitFor(() => controller.Volume == before + 1);
            iApp.OnMain(() => controller.CommandRoomVolumeDec.Execute());
            iApp.WaitForDevice("Lounge", r => Volume(r) == before);
        }

        private static uint Volume(IStandardRoom aRoom)
        {
            // The using declaration disposes the provider once its master volume has been read.
            using var zone = aRoom.CreateZoneVolumeControllerProvider();
            return zone.MasterVolumeController.Value.Volume.Value;
        }
    }
}
