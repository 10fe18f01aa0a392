/*
 * Keeps an observable list of view models for devices that need recovery in step with the store's
 * device update state. The constructor subscribes to the DeviceUpdates slice, and each change is
 * applied on the main thread. Each change updates matching entries in place, adds new devices,
 * removes devices no longer listed unless they were last shown as Updating, and schedules a
 * delayed removal for devices that report Success. Devices are matched by product id through the
 * nested comparer. Dispose cancels pending delayed removals and ends the subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Core.Common.Configuration.DeviceUpdates;
using Core.Common.Configuration.DeviceUpdates.Store;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Navigation;
using MvvmCross;
using meldaTo;
using CyreTro.Os.App;
using Redux;

namespace bravarex.Core.House.ViewModels
{
    public class DeviceRecoveryViewModel : BravarexViewModelBase<DefaultViewModelParams>, IDeviceRecoveryViewModel
    {
        private readonly IDisposable deviceUpdateSubscription;
        private readonly IDeviceUpdateManager deviceUpdateManager;
        private bool anyDeviceUpdating;
        /// <summary>
        /// Matches states by product id only, so Intersect and Except treat two states of the same
        /// device as equal even when their status differs.
        /// </summary>
        private readonly DeviceStateComparer deviceComparer = new DeviceStateComparer();
        /// <summary>
        /// Lets Dispose cancel delayed removals that have not run yet.
        /// </summary>
        private readonly CancellationTokenSource tokenSource = new CancellationTokenSource();
        private readonly Dictionary<string, IRecoverableDeviceViewModel> currentFallbackDeviceDictionary = new Dictionary<string, IRecoverableDeviceViewModel>();

        public ObservableCollection<IRecoverableDeviceViewModel> DevicesInFallbackObservableCollection { get; } = new ObservableCollection<IRecoverableDeviceViewModel>();

        public DeviceRecoveryViewModel(
            ILog log = null,
            IStore<AppState> store = null,
            ILocalisedTextProvider textProvider = null,
            INavigationService navService = null,
            IDeviceUpdateManager deviceUpdateManager = null) : base(log, store, textProvider, navService)
        {
            // Uses the IoC container when no manager is passed in.
            this.deviceUpdateManager = deviceUpdateManager ?? Mvx.IoCProvider.Resolve<IDeviceUpdateManager>();
            // DistinctUntilChanged suppresses repeated identical DeviceUpdates values, so
            // OnDeviceUpdateChanged runs only when the slice changes.
            deviceUpdateSubscription = this.store.Select(a => a.DeviceUpdates).DistinctUntilChanged().Subscribe(OnDeviceUpdateChanged);
            PageTitle = this.textProvider.Text("DeviceRecovery.PageTitle", "System Recovery");
        }

        public bool AnyDeviceUpdating
        {
            get => anyDeviceUpdating;
            set => SetProperty(ref anyDeviceUpdating, value);
        }

        public override void OnInitialized()
        {
        }

        private void OnDeviceUpdateChanged(DeviceUpdateState updateState)
        {
            try
            {
                // All collection changes run on the main thread because ObservableCollection
                // change notifications reach bound UI.
                InvokeOnMainThread(() =>
                {
                    IReadOnlyList<DeviceState> devicesRequiringRecovery = updateState.GetDevicesRequiringRecovery();
                    // This query is lazy, so each later use reads the collection as it then
                    // stands; the removal step also sees devices just added, and Except drops them
                    // again because they are in the recovery list.
                    IEnumerable<DeviceState> deviceInFallback = DevicesInFallbackObservableCollection.Select(device => device.State);
                    // update existing devices
                    DeviceState[] existingDevices = devicesRequiringRecovery.Intersect(DevicesInFallbackObservableCollection.Select(device => device.State), deviceComparer).ToArray();
                    // Assigns the new state to the existing view model instead of replacing the
                    // item, so the item keeps its place in the list.
                    for (int i = 0; i < existingDevices.Length; i++)
                    {
                        DeviceState existingDevice = existingDevices[i];
                        var roomViewModelToUpdate = DevicesInFallbackObservableCollection.First(d => d.State.ProductInformation.ProductId == existingDevice.ProductInformation.ProductId);
                        roomViewModelToUpdate.State = existingDevice;
                    }

                    // add new devices
                    DeviceState[] newDevices = devicesRequiringRecovery.Except(deviceInFallback, deviceComparer).ToArray();
                    // Example: the recovery list holds {A, B} and the screen shows {B, C}; B is
                    // updated in place, A is added, and C is removed unless its shown state is
                    // Updating.
                    foreach (DeviceState newDevice in newDevices)
                    {
                        DevicesInFallbackObservableCollection.Add(new RecoverableDeviceViewModel(newDevice, deviceUpdateManager, textProvider));
                    }

                    // remove missing devices
                    IEnumerable<DeviceState> deviceToRemove = deviceInFallback.Except(devicesRequiringRecovery, deviceComparer).ToArray();
                    // Filters on the state held by the view model, not the new one, so a device
                    // last shown as Updating stays listed after leaving the recovery list.
                    foreach (var roomToBeRemoved in deviceToRemove.Where(d => d.UpdateWorkerStatus != EUpdateWorkerStatus.Updating))
                    {
                        IRecoverableDeviceViewModel deviceViewModelToRemove = DevicesInFallbackObservableCollection
                            .Where(d => d.State.ProductInformation.ProductId == roomToBeRemoved.ProductInformation.ProductId).First();
                        DevicesInFallbackObservableCollection.Remove(deviceViewModelToRemove);
                    }

                    // Reads the full Devices map rather than the recovery list, so a device still
                    // on screen is found here once its status becomes Success.
                    string[] successRooms = updateState.Devices.Where(device => device.Value.UpdateWorkerStatus == EUpdateWorkerStatus.Success).Select(d => d.Value.ProductInformation.ProductId).ToArray();
                    for (int i = 0; i < successRooms.Length; i++)
                    {
                        var succesfullyRecoveredRoomId = successRooms[i];
                        var vmForRecoveredRoom = DevicesInFallbackObservableCollection.FirstOrDefault(d => d.State.ProductInformation.ProductId == succesfullyRecoveredRoomId);
                        if (vmForRecoveredRoom != null)
                        {
                            // Gives the view model its Success state so the item can show it
                            // during the delay.
                            vmForRecoveredRoom.State = updateState.Devices.Where(device => device.Value.ProductInformation.ProductId == vmForRecoveredRoom.State.ProductInformation.ProductId).First().Value;
                            // Removes the item on the main thread after 5000 ms unless the token
                            // is cancelled first. A later change while the device is still Success
                            // schedules another removal; removing an item that is already gone
                            // just returns false.
                            _ = Task.Delay(5000).ContinueWith(t => InvokeOnMainThread(() =>
                                {
                                    DevicesInFallbackObservableCollection.Remove(vmForRecoveredRoom);
                                }), tokenSource.Token);
                        }
                    }

                    // True if any device in the recovery list is Updating; false when that list is
                    // empty.
                    bool hasUpdatingDevices = false;
                    foreach (DeviceState device in devicesRequiringRecovery)
                    {
                        hasUpdatingDevices |= device.UpdateWorkerStatus == EUpdateWorkerStatus.Updating;
                    }
                    AnyDeviceUpdating = hasUpdatingDevices;

                });
            }
            catch (Exception ex)
            {
                // Logs with class and method names instead of letting the exception reach the
                // store subscription.
                log.With(nameof(DeviceRecoveryViewModel), nameof(OnDeviceUpdateChanged)).Write("Store subscription failed", ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cancels before disposing, because cancelling a disposed source throws
                // ObjectDisposedException.
                tokenSource.Cancel();
                tokenSource.Dispose();
                deviceUpdateSubscription?.Dispose();
            }

            base.Dispose(disposing);
        }

        private class DeviceStateComparer : IEqualityComparer<DeviceState>
        {
            public bool Equals(DeviceState x, DeviceState y)
            {
                // Two nulls, or two states without product information, compare equal because both
                // sides give null.
                return x?.ProductInformation?.ProductId == y?.ProductInformation?.ProductId;
            }

            public int GetHashCode(DeviceState state)
            {
                // Returns 0 for a null state or missing id, which matches Equals treating those as
                // equal.
                return state?.ProductInformation?.ProductId?.GetHashCode() ?? 0;
            }
        }
    }
}
