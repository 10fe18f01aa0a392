/*
 * Builds a simulated network and house, puts a ConfigurableDeviceManager on it, and registers the
 * app services that the rename view model resolves. The test class doubles as notification manager
 * and text provider. Every check polls with WaitFor because the device side updates asynchronously
 * on TestThread. Dispose undoes the setup in reverse.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using bravarex.Core;
using bravarex.Core.Common;
using bravarex.Core.Configuration.DeviceConfiguration;
using bravarex.Core.Configuration.DeviceConfiguration.ViewModels;
using bravarex.Core.Navigation;
using Core.Common.Notifications;
using CyreTro.Os.App;
using CyreTro.Os.Support;
using Redux;
using teldaBex.DeviceConfiguration;
using Tests.EndpointSupport;
using Xunit;

namespace Tests.Core2
{
    /// <summary>Renaming a room through the app's ConfigurableDeviceDetailsViewModel and ConfigurableDeviceManager, on the simulated house.</summary>
    [Collection("Mvx")]
    public class DeviceConfigurationTests : INotificationManager, ILocalisedTextProvider, IDisposable
    {
        private const string kLounge = "00:26:0f:00:00:01";
        private readonly meldaTo.Log iLog = new meldaTo.Log();
        private readonly TestThread iThread = new TestThread();
        private readonly TopologyNetwork iNetwork;
        private readonly TopologyVolkano iVolkano;
        private readonly InjectorAll iInjector;
        private readonly ConfigurableDeviceManager iDevices;

        public DeviceConfigurationTests()
        {
            iNetwork = new TopologyNetwork(iThread, 100, iLog);
            iVolkano = new TopologyVolkano(iLog, iNetwork, iNetwork);
            iInjector = new InjectorAll(iLog, false);
            iInjector.AddWatcher(iVolkano);
            iDevices = new ConfigurableDeviceManager(new ConfigurableDeviceWatcher(iLog, iThread, iVolkano, new[] { "tidalhifi.com" }), iThread);
            // Shared.Get keeps whatever MvvmCross' container already holds. If another test
            // registered these services first, its instances, including its store, are used and
            // the arguments here are dropped.
            var store = Shared.Get<IStore<AppState>>(new Store<AppState>((s, a) => s, new AppState()));
            Shared.Get<meldaTo.ILog>(iLog);
            Shared.Get<ILocalisedTextProvider>(this);
            Shared.Get<INotificationManager>(this);
            Shared.Get<INavigationService>(new NavigationService(store));
            Shared.Get<ICurrentRoomDetailProvider>(new CurrentRoomDetailProvider(store, iLog, this));
        }

        public void Dispose()
        {
            iDevices.Dispose();
            iInjector.RemoveWatcher(iVolkano);
            iInjector.Dispose();
            // iVolkano is disposed on iThread, so iThread must outlive it and is disposed last.
            iThread.Execute(iVolkano.Dispose);
            iNetwork.Dispose();
            iThread.Dispose();
        }

        public string Language => "en";
        /// <summary>
        /// The comment is returned unchanged as the localised text.
        /// </summary>
        public string Text(string key, string comment) => comment;
        public void ShowNotification(INotification notification) { }
        public void UpdateNotification(INotification updatedNotification) { }
        public void DismissNotification(uint notificationId) { }

        /// <summary>
        /// Polls aCondition on the calling thread every 10 ms and fails after 5 seconds without it
        /// holding. The condition is checked before the first sleep, so one that already holds
        /// costs no wait.
        /// </summary>
        private static void WaitFor(Func<bool> aCondition)
        {
            var clock = Stopwatch.StartNew();
            while (!aCondition())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(5), "timed out");
                Thread.Sleep(10);
            }
        }

        [Fact]
        public void RenamedRoomReachesTheDevice()
        {
            WaitFor(() => iDevices.GetDeviceByMacAddress(kLounge) != null);
            var device = iDevices.GetDeviceByMacAddress(kLounge);
            // config reads the simulated device's own configuration, which gives a check
            // independent of the manager.
            var config = iVolkano.Devices.Values.Single(d => d.MacAddress == kLounge).ProxyConfigApp;
            using var rename = new ConfigurableDeviceDetailsViewModel(TimeSpan.FromSeconds(1), iDevices);
            rename.Prepare(new ConfigurableDeviceDetailsViewModelParams("Rooms", "rename", device.Udn));
            // Room name and length limit arrive asynchronously after Prepare. Both must be loaded
            // before the save command's validation is meaningful.
            WaitFor(() => rename.RoomName == "Lounge" && rename.MaximumRoomNameLength == 20);

            // 21 characters is one more than the reported maximum of 20, so saving must be
            // refused.
            rename.NewRoomName = new string('x', 21);
            Assert.False(rename.CommandSave.CanExecute());
            rename.NewRoomName = "Den";
            rename.CommandSave.Execute();

            // The rename must reach the device's Product.Room value first and then flow back to
            // the manager's watched room name.
            WaitFor(() => config.TryGetValue("Product.Room").Result == (true, "Den"));
            WaitFor(() => device.RoomName.CurrentValue.Value == "Den");
        }
    }
}
