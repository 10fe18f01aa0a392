/*
 * Shows one device's update status, identified by MAC address, by subscribing to that device's
 * DeviceState in the Redux store and copying its fields into bindable properties whenever a
 * different state arrives. CalculateViewModelState reduces the check and worker statuses to one
 * view-model state and reports each real change through the callback. While an update runs, a
 * timer dispatches small progress increments back into the store, and they return through the same
 * subscription as the percentage value. Success cancels the increments and sets the value to 100,
 * and failure hides the percentage. Dispose ends the store subscription and the progress timer.
 */
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using meldaTo;
using Core.Common.Configuration.DeviceUpdates.Store;
using teldaBex.DeviceUpdates;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;
using Redux;
using AppState = bravarex.Core.AppState;
using EUpdateWorkerStatus = Core.Common.Configuration.DeviceUpdates.Store.EUpdateWorkerStatus;

namespace bravarex.Core.Configuration.DeviceUpdates.ViewModels
{
    internal class UpdatableDeviceViewModel : MvxViewModel, IUpdatableDeviceViewModel, INotifyPropertyChanged, IDisposable
    {
        private readonly ILog log;
        private readonly IStore<AppState> store;
        private readonly IDisposable storeSubscription;
        /// <summary>
        /// Called with MacAddress each time ViewModelState actually changes value.
        /// </summary>
        private readonly Action<string>? onStateChangedCallback;
        /// <summary>
        /// Null when the MvvmCross IoC provider is null, in which case ExaktUpdatesTitle is also
        /// null.
        /// </summary>
        private readonly ILocalisedTextProvider? textProvider;
        private readonly IDeviceUpdateViewModel parentVM;

        private string? roomName;
        private string? deviceName;
        private string? modelName;
        private string? productImage;

        private bool isDeviceAvailable;
        private bool deviceIsCore4;
        private string? newFirmwareVersion;
        private EUpdatableDeviceViewModelState viewModelState;
        private EUpdateWorkerStatus workerStatus;
        private EUpdateCheckStatus checkStatus;
        private IReadOnlyList<ExaktUpdate> exaktUpdates = Array.Empty<ExaktUpdate>();
        private int updateProgressPercentageValue;
        private string? updateProgressPercentageString;

        private IDisposable? updateProgressPercentageSubscription;
        /// <summary>
        /// Cancelled on success so that delayed increments which have not started yet do not
        /// dispatch.
        /// </summary>
        private CancellationTokenSource gradualIncrementTokenSource = new();
        /// <summary>
        /// Cleared on failure or timeout, which makes UpdateProgressPercentageString empty; nothing
        /// in this class sets it back to true.
        /// </summary>
        private bool shouldShowPercentageIndicator = true;

        private const int approximateSecondsForCore4UpdateToComplete = 180;
        private const int approximateSecondsForCore1UpdateToComplete = 480;

        public UpdatableDeviceViewModel(string deviceMacAddress,
                                        string deviceProductId,
                                        IStore<AppState> store,
                                        ILog log,
                                        Action<string> onStateChangedCallback,
                                        IDeviceUpdateViewModel parentViewModel)
        {
            MacAddress = deviceMacAddress;
            ProductId = deviceProductId;
            this.store = store;
            this.log = log;
            this.onStateChangedCallback = onStateChangedCallback;
            textProvider = Mvx.IoCProvider?.Resolve<ILocalisedTextProvider>();
            parentVM = parentViewModel;

            // A missing entry for this MAC address yields null, which UpdateViewModel ignores;
            // DistinctUntilChanged drops states equal to the previous one, so repeated store
            // notifications do not redo the update.
            storeSubscription = store.Select(state =>
            {
                state.DeviceUpdates.Devices.TryGetValue(this.MacAddress, out var deviceState);
                return deviceState;
            })
            .DistinctUntilChanged()
            .Subscribe(UpdateViewModel);
        }

        public string MacAddress { get; }

        public string ProductId { get; }

        public string? RoomName
        {
            get => roomName;
            private set => SetProperty(ref roomName, value);
        }

        public string? DeviceName
        {
            get => deviceName;
            private set => SetProperty(ref deviceName, value);
        }

        public string? ModelName
        {
            get => modelName;
            private set => SetProperty(ref modelName, value);
        }

        public string? ProductImage
        {
            get => productImage;
            private set => SetProperty(ref productImage, value);
        }

        public bool IsDeviceAvailable
        {
            get => isDeviceAvailable;
            private set => SetProperty(ref isDeviceAvailable, value);
        }

        public string? NewFirmwareVersion
        {
            get => newFirmwareVersion;
            private set => SetProperty(ref newFirmwareVersion, value);
        }

        public IReadOnlyList<ExaktUpdate> ExaktUpdates
        {
            get => exaktUpdates;
            private set => SetProperty(ref exaktUpdates, value);
        }

        public IMvxCommand<IUpdatableDeviceViewModel> CommandInitiateUpdate => parentVM.CommandUpdateDevice;

        public EUpdatableDeviceViewModelState ViewModelState
        {
            get => viewModelState;
            private set
            {
                // SetProperty returns true only when the value differs, so the callback fires only
                // on real transitions.
                if (SetProperty(ref viewModelState, value))
                {
                    onStateChangedCallback?.Invoke(MacAddress);
                }
            }
        }

        public string? ExaktUpdatesTitle => textProvider?.Text("DeviceUpdates.ExaktUpdates.Title", "Exakt Updates");

        private int UpdateProgressPercentageValue
        {
            get => updateProgressPercentageValue;
            set
            {
                SetProperty(ref updateProgressPercentageValue, value);
                // The string is derived from this value, so its change is announced here as well.
                RaisePropertyChanged(nameof(UpdateProgressPercentageString));
            }
        }

        /// <summary>
        /// For example, a value of 42 shows "42%", and after a failure it shows an empty string.
        /// </summary>
        public string? UpdateProgressPercentageString => !shouldShowPercentageIndicator ? string.Empty : $"{updateProgressPercentageValue}%";

        public EUpdateWorkerStatus WorkerStatus
        {
            get => workerStatus;
            set => SetProperty(ref workerStatus, value);
        }

        public EUpdateCheckStatus CheckStatus
        {
            get => checkStatus;
            set => SetProperty(ref checkStatus, value);
        }

        private void StartProgressIndicator()
        {
            Random rand = new();

            _ = deviceIsCore4
                ? approximateSecondsForCore4UpdateToComplete
                : approximateSecondsForCore1UpdateToComplete;

            // Every 4 seconds, waits a random 0 to 2999 ms and then dispatches the current value
            // plus one. For example, 57 dispatches 58, and the store change updates the value
            // through UpdateViewModel. At 99 it dispatches 100, after which the check fails and
            // the increments stop. The token only prevents continuations that have not started
            // yet.
            updateProgressPercentageSubscription = Observable.Interval(TimeSpan.FromSeconds(4)).Subscribe(_ =>

            Task.Delay(rand.Next(0, 3000)).ContinueWith(t =>
                {
                    if (UpdateProgressPercentageValue <= 99)
                    {
                        store.Dispatch(new UpdatableDeviceSetProgressValue(MacAddress, updateProgressPercentageValue + 1));
                    }
                }, gradualIncrementTokenSource.Token)
            );
        }

        public void UpdateViewModel(DeviceState? updateState)
        {
            try
            {
                if (updateState is not null)
                {
                    RoomName = updateState.ProductInformation.RoomName;
                    DeviceName = updateState.ProductInformation.DeviceName;
                    ModelName = updateState.ProductInformation.Model;
                    ProductImage = updateState.ProductInformation.ProductImage;
                    IsDeviceAvailable = updateState.IsAvailable;

                    // Runs before WorkerStatus is assigned and reads the state directly, so it can
                    // call OnUpdateSuccess, which sets the value to 100 first.
                    CalculateViewModelState(updateState);

                    NewFirmwareVersion = updateState.PendingUpdateState?.NewFirmwareVersion;
                    WorkerStatus = updateState.UpdateWorkerStatus;
                    CheckStatus = updateState.UpdateCheckStatus;

                    // Store progress is copied only while updating, so on Success the 100 set by
                    // OnUpdateSuccess is not overwritten by the stored percentage.
                    if (WorkerStatus == EUpdateWorkerStatus.Updating)
                    {
                        UpdateProgressPercentageValue = updateState.UpdateProgressPercentage;
                    }

                    // ToList returns a List, which implements IReadOnlyList, so the cast succeeds;
                    // it is null when there is no pending state or no update list, and the next
                    // line replaces that with an empty array.
                    var update = updateState.PendingUpdateState?.ExaktUpdates?.ToList() as IReadOnlyList<ExaktUpdate>;
                    ExaktUpdates = update ?? Array.Empty<ExaktUpdate>();
                }
            }
            catch (Exception ex)
            {
                // Any exception from the property setters or the state mapping is logged with the
                // MAC address instead of escaping the subscription callback.
                log.With(nameof(UpdatableDeviceViewModel), nameof(UpdateViewModel)).Write($"Store subscription for device '{MacAddress}' failed.", ex);
            }
        }

        private void CalculateViewModelState(DeviceState deviceState)
        {
            // An available update takes precedence unless an update is already running. With only
            // firmware it is FirmwareUpdateAvailable and with only Exakt updates it is
            // ExaktUpdateAvailable; with both, or with neither, it is CombinedUpdateAvailable.
            if (deviceState.UpdateCheckStatus == EUpdateCheckStatus.UpdateAvailable
                && deviceState.UpdateWorkerStatus != EUpdateWorkerStatus.Updating)
            {
                var hasExaktUpdates = deviceState.PendingUpdateState?.ExaktUpdates?.Any() ?? false;
                var hasFirmwareUpdate = !string.IsNullOrEmpty(deviceState.PendingUpdateState?.NewFirmwareVersion);

                if (hasFirmwareUpdate && !hasExaktUpdates)
                {
                    ViewModelState = EUpdatableDeviceViewModelState.FirmwareUpdateAvailable;
                    return;
                }

                if (!hasFirmwareUpdate && hasExaktUpdates)
                {
                    ViewModelState = EUpdatableDeviceViewModelState.ExaktUpdateAvailable;
                    return;
                }

                ViewModelState = EUpdatableDeviceViewModelState.CombinedUpdateAvailable;
                return;
            }

            // Idle with no available update maps to Unknown.
            if (deviceState.UpdateWorkerStatus == EUpdateWorkerStatus.Idle)
            {
                ViewModelState = EUpdatableDeviceViewModelState.Unknown;
                return;
            }

            switch (deviceState.UpdateWorkerStatus)
            {
                case EUpdateWorkerStatus.Updating:
                
                    // Starts the timer only on the first Updating state; later Updating states
                    // reuse it.
                    if (updateProgressPercentageSubscription is null)
                    {
                        StartProgressIndicator();
                    }

                    ViewModelState = EUpdatableDeviceViewModelState.Updating;
                    break;

                case EUpdateWorkerStatus.Timeout:
                case EUpdateWorkerStatus.Failed:
                    ViewModelState = EUpdatableDeviceViewModelState.UpdateFailed;
                    // Stops further increments and hides the percentage, raising the notification
                    // directly because the value itself does not change.
                    updateProgressPercentageSubscription?.Dispose();
                    shouldShowPercentageIndicator = false;
                    RaisePropertyChanged(nameof(UpdateProgressPercentageString));
                    break;

                case EUpdateWorkerStatus.Success:
                    OnUpdateSuccess();
                    break;
            }
        }

        private void OnUpdateSuccess()
        {
            // Cancelled before the timer is disposed, so increments already waiting in Task.Delay
            // do not push the value after success.
            gradualIncrementTokenSource.Cancel();

            updateProgressPercentageSubscription?.Dispose();
            UpdateProgressPercentageValue = 100;
            ViewModelState = EUpdatableDeviceViewModelState.UpdateSuccess;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Ends the store subscription, so UpdateViewModel is no longer called.
                storeSubscription?.Dispose();
                gradualIncrementTokenSource?.Dispose();
                updateProgressPercentageSubscription?.Dispose();
            }
        }
    }
}
