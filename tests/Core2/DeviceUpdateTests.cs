/*
 * Runs the app's update flow end to end. A DeviceUpdateManager over an UpdatableDeviceWatcher on
 * the simulated house dispatches into a store whose reducer rebuilds only the DeviceUpdates slice.
 * Each test waits until the watcher shows an available, updatable device and the store holds its
 * state. It then starts the update on iThread and polls the store status, the watcher's check
 * status and the notices collected by the class acting as notification manager.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using bravarex.Core;
using Core.Common.Configuration.DeviceUpdates;
using Core.Common.Configuration.DeviceUpdates.Store;
using Core.Common.Notifications;
using CyreTro.Os.App;
using CyreTro.Os.Support;
using Redux;
using teldaBex.DeviceUpdates;
using teldaBex.DeviceUpdates.Components;
using Tests.EndpointSupport;
using Xunit;

namespace Tests.Core2
{
    /// <summary>The app's DeviceUpdateManager and update store over 008's watcher on the simulated house.</summary>
    public class DeviceUpdateTests : INotificationManager, ILocalisedTextProvider, IDisposable
    {
        private const string kLounge = "00:26:0f:00:00:01";
        private const string kKitchen = "00:26:0f:00:00:02";
        private readonly meldaTo.Log iLog = new meldaTo.Log();
        private readonly TestThread iThread = new TestThread();
        private readonly TopologyNetwork iNetwork;
        private readonly TopologyVolkano iVolkano;
        private readonly InjectorAll iInjector;
        private readonly Store<AppState> iStore;
        private readonly UpdatableDeviceWatcher iWatcher;
        private readonly DeviceUpdateManager iUpdates;
        private readonly ConcurrentQueue<string> iNotices = new ConcurrentQueue<string>();

        public DeviceUpdateTests()
        {
            iNetwork = new TopologyNetwork(iThread, 100, iLog);
            iVolkano = new TopologyVolkano(iLog, iNetwork, iNetwork);
            iInjector = new InjectorAll(iLog, false);
            iInjector.AddWatcher(iVolkano);
            var reducer = new DeviceUpdateReducer(iLog);
            // Every other AppState slice is passed through unchanged, so this store reacts only to
            // update actions.
            iStore = new Store<AppState>((s, a) => new AppState(s.House, s.SelectedRoom, s.Browse, s.Search, s.Queue, s.Settings, s.Navigation,
                s.Account, s.Onboarding, s.NCSI, reducer.Reduce(s.DeviceUpdates, a), s.ReviewPrompt), new AppState());
            iWatcher = new UpdatableDeviceWatcher(iLog, iThread, iVolkano);
            iUpdates = new DeviceUpdateManager(iWatcher, iThread, iLog, iStore, this, this, () => { });
        }

        public void Dispose()
        {
            iUpdates.Dispose();
            iInjector.RemoveWatcher(iVolkano);
            iInjector.Dispose();
            iThread.Execute(iVolkano.Dispose);
            iNetwork.Dispose();
            iThread.Dispose();
        }

        public string Language => "en";
        public string Text(string key, string comment) => comment;
        /// <summary>
        /// Each notice message is queued so that tests can count them and check the wording of the
        /// single one expected.
        /// </summary>
        public void ShowNotification(INotification notification) => iNotices.Enqueue(notification.Message);
        public void UpdateNotification(INotification updatedNotification) { }
        public void DismissNotification(uint notificationId) { }

        /// <summary>
        /// Looks up the store's per-device update state by MAC. Update waits for this lookup to be
        /// non-null before starting.
        /// </summary>
        private DeviceState Device(string aMac) => iStore.GetState().DeviceUpdates.GetStateForDevice(aMac);

        /// <summary>
        /// Polls on the calling thread every 10 ms and fails after 5 seconds. Callers wrap watcher
        /// reads in On themselves.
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

        // The update is looked for on the device that the manager watches, once the store holds the device.
        private void Update(string aMac)
        {
            // The watcher part is read on iThread through On and the store part is read directly.
            // The loop ends only once both hold for aMac.
            WaitFor(() => On(() => iWatcher.Devices.Values.Any(d => d.MacAddress == aMac && d.SupportsUpdating.Value && d.UpdateCheckStatus.Value == EUpdateCheckStatus.UpdateAvailable)) && Device(aMac) != null);
            // The manager is asked on iThread and its outcome isn't taken here. Tests observe the
            // outcome through the store, the watcher and the notices.
            iThread.Execute(() => iUpdates.UpdateDevice(aMac, EDeviceUpdateType.StandardUpdate));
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

        [Fact]
        public void FoundUpdateRunsToDone()
        {
            Update(kLounge);

            WaitFor(() => Device(kLounge).UpdateWorkerStatus == EUpdateWorkerStatus.Success);
            // After success, the simulated lounge must stop reporting an available update.
            WaitFor(() => On(() => iWatcher.Devices.Values.Single(d => d.MacAddress == kLounge).UpdateCheckStatus.Value) == EUpdateCheckStatus.NoUpdates);
            // Exactly one notice is expected. Its English prefix is predictable because Text
            // returns each comment unchanged.
            WaitFor(() => iNotices.Count == 1);
            Assert.StartsWith("Updated ", Assert.Single(iNotices));
        }

        [Fact]
        public void FailedUpdateIsReported()
        {
            Update(kKitchen);

            WaitFor(() => Device(kKitchen).UpdateWorkerStatus == EUpdateWorkerStatus.Failed);
            WaitFor(() => iNotices.Count == 1);
            Assert.StartsWith("Failed to update ", Assert.Single(iNotices));
        }
    }
}
