using Core.Common.Configuration.DeviceUpdates.Store;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace bravarex.Core.House.ViewModels
{
    public interface IRecoverableDeviceViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Device state for the recoverable device. This allows accessing the device's information such as room name, model name,
        /// product ID, latest update message, update worker status, etc.
        /// </summary>
        DeviceState State { get; set; }

        /// <summary>
        /// Room name of the recoverable device. This is the room name that is displayed in the house view.
        /// </summary>
        string RoomName { get; }

        /// <summary>
        /// Model name of the recoverable device. This is the model name that is displayed in the house view.
        /// </summary>
        string ModelName { get; }

        /// <summary>
        /// Product ID of the recoverable device. This is used to identify the product ID the React Native app will use to setup
        /// a recovery and interact with the device.
        /// </summary>
        string ProductId { get; }

        /// <summary>
        /// Latest update message from the device update executor. This message is displayed in the house view along with the product information.
        /// </summary>
        string UpdateMessage { get; }

        /// <summary>
        /// Gets text that should be displayed on the central button on device recovery page.
        /// This is used to indicate the current state of the device update executor. For example, when an update is in progress, the button
        /// will display "Recovering...".
        /// </summary>
        string ButtonText { get; }

        /// <summary>
        /// Gets a value indicating whether the device is currently performing an update via the device update executor.
        /// Commonly used in the UI to show "Recovering..." instead of "Recover" and vice-versa.
        /// </summary>
        bool IsRecovering { get; }

        /// <summary>
        /// Gets a value indicating whether the device update executor is running for this device.
        /// </summary>
        bool IsExecutorRunning { get; }

        /// <summary>
        /// Command to trigger a recovery for the device. This command initiates a repair update through
        /// the device update executor configured for this instance of the app.
        /// </summary>
        public IMvxCommand CommandRecoverDevice { get; }
    }
    /// <summary>
    /// Wraps one device state for the recovery page; every displayed value is read from the current
    /// state, so swapping it through State refreshes the whole view.
    /// </summary>
    public class RecoverableDeviceViewModel : MvxViewModel, IRecoverableDeviceViewModel
    {
        private DeviceState state;
        private readonly string buttonTextDefault;
        private readonly string buttonTextRecovering;
        private readonly string buttonTextFailed;
        private readonly string buttonTextTimeout;
        private readonly string buttonTextSuccess;

        public RecoverableDeviceViewModel(
            DeviceState deviceState,
            global::Core.Common.Configuration.DeviceUpdates.IDeviceUpdateManager deviceUpdateManager,
            CyreTro.Os.App.ILocalisedTextProvider textProvider)
        {
            // The manager is captured by the recover command, so it must be present before the
            // command can run.
            CyreTro.Os.App.Do.Assert(deviceUpdateManager != null);
            state = deviceState;

            // The command can run only while the worker is idle and no executor is running, so a
            // second repair cannot start over one in progress.
            CommandRecoverDevice = new MvxCommand(
                execute: () => deviceUpdateManager.UpdateDevice(state.ProductInformation.RoomName, teldaBex.DeviceUpdates.EDeviceUpdateType.Recover),
                canExecute: () => state.UpdateWorkerStatus == EUpdateWorkerStatus.Idle && state.ExecutorRunning == false
                );

            // Labels are resolved once at construction, so a language change afterwards is not
            // reflected on an existing instance.
            buttonTextDefault = textProvider.Text("DeviceRecovery.Recover", "Recover");
            buttonTextRecovering = textProvider.Text("DeviceRecovery.Recovering", "Recovering");
            buttonTextTimeout = textProvider.Text("DeviceRecovery.Timeout", "Timeout");
            buttonTextFailed = textProvider.Text("DeviceRecovery.Failed", "Failed");
            buttonTextSuccess = textProvider.Text("DeviceRecovery.Success", "Success");
        }

        public DeviceState State
        {
            get => state;
            // Replacing the state raises change for every property, since all of them read from
            // it, and re-evaluates the recover command so the button enables or disables with the
            // new status.
            set
            {
                state = value;
                RaiseAllPropertiesChanged();
                CommandRecoverDevice.RaiseCanExecuteChanged();
            }
        }

        public string RoomName => state.ProductInformation.RoomName;

        public string ModelName => state.ProductInformation.Model;

        public string ProductId => state.ProductInformation.ProductId;

        public string UpdateMessage => state.UpdateMessage;

        public string ButtonText
        {
            get
            {
                // Any unlisted status shows an empty label; only the five handled
                // statuses have localised text.
                return state.UpdateWorkerStatus switch
                {
                    EUpdateWorkerStatus.Updating => buttonTextRecovering,
                    EUpdateWorkerStatus.Failed => buttonTextFailed,
                    EUpdateWorkerStatus.Timeout => buttonTextTimeout,
                    EUpdateWorkerStatus.Success => buttonTextSuccess,
                    EUpdateWorkerStatus.Idle => buttonTextDefault,
                    _ => "",
                };
            }
        }

        public bool IsRecovering => state.UpdateWorkerStatus == EUpdateWorkerStatus.Updating;

        public bool IsExecutorRunning => state.ExecutorRunning;

        public IMvxCommand CommandRecoverDevice { get; }
    }
}
