/*
 * Refreshes device lists on a timer only while needed: the store is watched for any device whose
 * update worker reports Updating, that flag is OR-ed with the missing-device flag from
 * MissingDeviceManager, and the result drives a RepeatTimer that calls the supplied refresh
 * action. Dispose releases the timer before the manager.
 */
using Core.Common.Configuration.DeviceUpdates.Store;
using CyreTro.Os;
using CyreTro.Os.App;
using Redux;
using System;
using System.Linq;
using System.Reactive.Linq;

namespace bravarex.Core.Support
{
    public class DeviceDiscoveryHelper : IDisposable
    {
        private readonly RepeatTimer deviceListRefresher;
        private readonly TimeSpan kTimeSpan = TimeSpan.FromSeconds(30);
        private readonly MissingDeviceManager missingDeviceManager;

        public DeviceDiscoveryHelper(IWatchableThread watchableThread, ITopologyVolkano topologyVolkano, IStore<AppState> store, Action refreshDeviceLists)
        {
            missingDeviceManager = new MissingDeviceManager(watchableThread, topologyVolkano);

            // CombineLatest emits nothing until both sources have produced a value, so the timer
            // gets no signal before the missing-device stream first emits; DistinctUntilChanged
            // drops repeated store flags.
            var shouldTimerRun = store.Select(state => state.DeviceUpdates.Devices.Values.Any(x => x.UpdateWorkerStatus == EUpdateWorkerStatus.Updating))
                .DistinctUntilChanged()
                .CombineLatest(missingDeviceManager.HasMissingDevices,
                    (itm1, itm2) => itm1 || itm2);

            deviceListRefresher = new RepeatTimer(shouldTimerRun, kTimeSpan, refreshDeviceLists, false);
        }

        public void Dispose()
        {
            deviceListRefresher.Dispose();
            missingDeviceManager.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
