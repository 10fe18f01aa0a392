/*
 * Drives the device update and configuration watchers directly over the simulated house, with no
 * app store. Each test builds a watcher on iVolkano, waits for the device or source it needs, and
 * calls an update or configuration method. It checks both the returned status and the watched
 * values. Watchable state is read through On so that it happens on iThread, and WaitFor evaluates
 * its condition there too.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using CyreTro.Os.App;
using CyreTro.Os.Support;
using teldaBex.DeviceConfiguration;
using teldaBex.DeviceUpdates;
using teldaBex.DeviceUpdates.Components;
using Tests.EndpointSupport;
using Xunit;

namespace Tests.DeviceUpdates
{
    /// <summary>008's update and configuration watchers over the simulated house's TopologyVolkano, as 005's App joins them.</summary>
    public class DeviceUpdateTests : IDisposable
    {
        private const string kLounge = "00:26:0f:00:00:01";
        private const string kKitchen = "00:26:0f:00:00:02";
        private readonly meldaTo.Log iLog = new meldaTo.Log();
        private readonly TestThread iThread = new TestThread();
        private readonly TopologyNetwork iNetwork;
        private readonly TopologyVolkano iVolkano;
        private readonly InjectorAll iInjector;

        public DeviceUpdateTests()
        {
            iNetwork = new TopologyNetwork(iThread, 100, iLog);
            iVolkano = new TopologyVolkano(iLog, iNetwork, iNetwork);
            iInjector = new InjectorAll(iLog, false);
            iInjector.AddWatcher(iVolkano);
        }

        public void Dispose()
        {
            iInjector.RemoveWatcher(iVolkano);
            iInjector.Dispose();
            iThread.Execute(iVolkano.Dispose);
            iNetwork.Dispose();
            iThread.Dispose();
        }

        /// <summary>
        /// Runs aFunction through iThread.Execute and returns the value it stored in the captured
        /// local.
        /// </summary>
        private T On<T>(Func<T> aFunction)
        {
            T result = default;
            iThread.Execute(() => result = aFunction());
            return result;
        }

        /// <summary>
        /// Each check runs on iThread through On and is retried every 10 ms until 5 seconds have
        /// passed.
        /// </summary>
        private void WaitFor(Func<bool> aCondition)
        {
            var clock = Stopwatch.StartNew();
            while (!On(aCondition))
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(5), "timed out");
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// aMac chooses the key to match, so the same helper finds devices by MAC and sources by
        /// system name. It waits until a match exists, and Single then fails if more than one
        /// matches.
        /// </summary>
        private T Device<T>(IWatchableUnordered<T> aDevices, Func<T, string> aMac, string aMacAddress)
        {
            WaitFor(() => aDevices.Values.Any(d => aMac(d) == aMacAddress));
            return On(() => aDevices.Values.Single(d => aMac(d) == aMacAddress));
        }

        [Fact]
        public void AnUpdateFoundForADeviceRunsThroughTheUpdateStatesToDone()
        {
            using var watcher = new UpdatableDeviceWatcher(iLog, iThread, iVolkano);
            var device = Device(watcher.Devices, d => d.MacAddress, kLounge);
            // The update check finishes after discovery, so its status is awaited before the
            // release details are read.
            WaitFor(() => device.UpdateCheckStatus.Value == EUpdateCheckStatus.UpdateAvailable && device.SupportsUpdating.Value);
            Assert.Equal("4.101.502", device.UpdateInformation.Value.NewFirmwareVersion);
            Assert.Equal(new DateTime(2026, 11, 30), device.UpdateInformation.Value.ReleaseDate);
            var running = new List<bool>();
            var messages = new List<string>();
            // The expected sequence false, true, false below means the first recorded value is the
            // idle state before the update starts.
            using var runningWatcher = On(() => device.ExecutorRunning.CreateWatcher(running.Add));
            using var messageWatcher = On(() => device.UpdateJobMessage.CreateWatcher(messages.Add));

            // Result blocks the test thread until the device reports the outcome of the update.
            Assert.Equal(EUpdateStatus.Success, device.UpdateDevice(EDeviceUpdateType.StandardUpdate).Result);

            WaitFor(() => device.UpdateCheckStatus.Value == EUpdateCheckStatus.NoUpdates && messages.Contains("Update complete"));
            // running is copied on iThread, where its watcher appends, so the array isn't read
            // while it is being written.
            Assert.Equal(new[] { false, true, false }, On(() => running.ToArray()));
            // Nothing is left to apply, which the device refuses as temporarily unavailable.
            Assert.Equal(EUpdateStatus.TemporarilyUnavailable, device.UpdateDevice(EDeviceUpdateType.StandardUpdate).Result);
        }

        [Fact]
        public void AFailedUpdateJobReportsTheFailure()
        {
            using var watcher = new UpdatableDeviceWatcher(iLog, iThread, iVolkano);
            var device = Device(watcher.Devices, d => d.MacAddress, kKitchen);
            // In this simulation the kitchen device's update job fails, as the assertions below
            // expect.
            WaitFor(() => device.UpdateCheckStatus.Value == EUpdateCheckStatus.UpdateAvailable);
            var messages = new List<string>();
            using var messageWatcher = On(() => device.UpdateJobMessage.CreateWatcher(messages.Add));

            Assert.Equal(EUpdateStatus.Failure, device.UpdateDevice(EDeviceUpdateType.StandardUpdate).Result);

            WaitFor(() => messages.Contains("Update failed"));
            // A failed job leaves the update still available, unlike the success case, which moves
            // to NoUpdates.
            Assert.Equal(EUpdateCheckStatus.UpdateAvailable, On(() => device.UpdateCheckStatus.Value));
        }

        [Fact]
        public void AChangedRoomNameReachesTheDeviceAndAnInvalidOneDoesNot()
        {
            using var watcher = new ConfigurableDeviceWatcher(iLog, iThread, iVolkano, new[] { "tidalhifi.com" });
            var device = Device(watcher.Devices, d => d.MacAddress, kLounge);
            // Support flag, room name and length limit arrive separately, so all three are awaited
            // before any set.
            WaitFor(() => device.SupportsConfiguration.Value && device.RoomName.CurrentValue.Value == "Lounge" && device.RoomName.LengthBounds.Value.MaxLength == 20);
            var config = On(() => iVolkano.Devices.Values.Single(d => d.MacAddress == kLounge).ProxyConfigApp);

            // 21 characters exceeds the limit of 20, so the set returns false and Product.Room
            // must stay unchanged.
            Assert.False(device.SetRoomName(new string('x', 21)).Result);
            Assert.True(device.SetRoomName("Den").Result);

            // The device's own config is checked as soon as the set completes. The watched value
            // is then awaited to catch up.
            Assert.Equal((true, "Den"), config.TryGetValue("Product.Room").Result);
            WaitFor(() => device.RoomName.CurrentValue.Value == "Den");
            // A room name change needs no reboot, in contrast to the source visibility change
            // below.
            Assert.False(On(() => device.RoomName.RequiresReboot.Value));
        }

        [Fact]
        public void AVisibilityChangeThatNeedsARebootSaysSo()
        {
            using var watcher = new ConfigurableDeviceWatcher(iLog, iThread, iVolkano, new string[0]);
            var device = Device(watcher.Devices, d => d.MacAddress, kLounge);
            // Sources are watchable too, so the same helper finds HDMI 1 by its system name.
            var hdmi = Device(device.Sources, s => s.SourceSystemName, "HDMI 1");
            // The source must report the reboot flag, current visibility 1 and an allowed value 0
            // before hiding it can be expected to move the value to 0.
            WaitFor(() => hdmi.Visibility.RequiresReboot.Value && hdmi.Visibility.CurrentValue.Value == 1 && hdmi.Visibility.AllowedValues.Value?.ContainsKey(0) == true);

            Assert.True(device.SetSourceVisibility("HDMI 1", false).Result);

            WaitFor(() => hdmi.Visibility.CurrentValue.Value == 0);
        }
    }
}
