/*
 * Presents a rename-room form for one configurable device, found by its UDN, and drives the rename
 * through a wait for the device to restart. On initialization it looks up the device. It starts a
 * watcher that reports details and availability back through the change-delegate callbacks below.
 * It also subscribes to the room-name configuration value so the nested string view model tracks
 * the current name and its length bounds. Saving moves to Busy, resets two wait handles and
 * commits through the nested view model, whose commit callback sends the name to the device and
 * then, on a long-running task, waits for the device to disappear and then reappear. Success shows
 * a notification and navigates back, while a failure or timeout logs and moves to Error, where
 * Retry repeats the save.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Core.Common.Notifications;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Configuration.DeviceConfiguration.ViewModels.ConfigurationValues;
using bravarex.Core.Configuration.DeviceConfiguration.Watchers;
using teldaBex.DeviceConfiguration;
using MvvmCross;
using MvvmCross.Commands;
using meldaTo;
using CyreTro.Os.App;
using ConfigurableDeviceWatcher = bravarex.Core.Configuration.DeviceConfiguration.Watchers.ConfigurableDeviceWatcher;

namespace bravarex.Core.Configuration.DeviceConfiguration.ViewModels
{
    /// <summary>
    /// Route parameters for this view model; the constructor's deviceId argument is exposed as
    /// DeviceUdn.
    /// </summary>
    internal class ConfigurableDeviceDetailsViewModelParams : BravarexViewModelParams, IConfigurableDeviceDetailsViewModelParams
    {
        public ConfigurableDeviceDetailsViewModelParams(string sourceHandler, string routeSegment, string deviceId)
            : base(sourceHandler, routeSegment)
        {
            DeviceUdn = deviceId;
        }

        public string DeviceUdn { get; }
    }

    public class ConfigurableDeviceDetailsViewModel :
        BravarexViewModelBase<IConfigurableDeviceDetailsViewModelParams>,
        IConfigurableDeviceDetailsViewModel,
        IConfigurationValueHostViewModel,
        ConfigurableDeviceWatcher.IChangeDelegate
    {
        /// <summary>
        /// The disappear wait and the reappear wait each use this timeout on their own, so with the
        /// default a rename can run up to 50 seconds before it is reported as an error.
        /// </summary>
        internal static readonly TimeSpan kDefaultReappearTimeout = TimeSpan.FromSeconds(25);

        /// <summary>
        /// Translates property names raised by the nested room-name view model into this view
        /// model's wrapper property names, so bindings on NewRoomName, IsRoomNameValid and the
        /// others refresh.
        /// </summary>
        private static readonly Dictionary<string, string> kRoomPropertyNameMap = new Dictionary<string, string>
        {
            { nameof(StringConfigurationValueViewModel.NewValue), nameof(NewRoomName) },
            { nameof(StringConfigurationValueViewModel.IsValid), nameof(IsRoomNameValid) },
            { nameof(StringConfigurationValueViewModel.HasChanged), nameof(HasRoomNameChanged) },
            { nameof(StringConfigurationValueViewModel.MinLength), nameof(MinimumRoomNameLength) },
            { nameof(StringConfigurationValueViewModel.MaxLength), nameof(MaximumRoomNameLength) },
        };

        private enum EDeviceReappearState : byte
        {
            RenameIssued,
            Disappeared,
            Reappeared
        }

        public ConfigurableDeviceDetailsViewModel()
            : this(kDefaultReappearTimeout)
        {
        }

        internal ConfigurableDeviceDetailsViewModel(TimeSpan deviceReappearTimeout, IConfigurableDeviceManager deviceManager = null)
        {
            // When no manager is passed in, it is resolved from the MvvmCross IoC container.
            this.deviceManager = deviceManager ?? Mvx.IoCProvider.Resolve<IConfigurableDeviceManager>();
            notificationManager = Mvx.IoCProvider.Resolve<INotificationManager>();
            // This view model is passed as the host, so the nested view model reports its property
            // changes through RaisePropertyChanged(sender, args), and OnRoomNameCommitted runs
            // when its commit command executes.
            roomNameConfigurationViewModel = new StringConfigurationValueViewModel(this, OnRoomNameCommitted);

            disposeHandler = new DisposeHandler();
            // Both handles start unset and are set only by OnDeviceAvailabilityChanged.
            deviceAliveWaitHandle = new ManualResetEventSlim(false);
            deviceByeByeWaitHandle = new ManualResetEventSlim(false);
            
            this.deviceReappearTimeout = deviceReappearTimeout;
            // Starts in Form, and every transition calls OnViewModelStateChanged, which refreshes
            // the state bindings and the enablement of every command.
            viewModelState = new ViewModelStateComponent<EConfigurableDeviceDetailsViewModelState>(
                EConfigurableDeviceDetailsViewModelState.Form, OnViewModelStateChanged);

            CommandCancel = CommandNavigateBack;
            // Save is enabled only for a valid, changed name while in Form, so it is disabled
            // during Busy, Error and Success.
            CommandSave = new MvxCommand(OnSaveAndContinue, () => IsRoomNameValid
                                                                  && HasRoomNameChanged
                                                                  && viewModelState.CurrentState ==
                                                                  EConfigurableDeviceDetailsViewModelState.Form);
            CommandRetry = new MvxCommand(OnRetry, () => viewModelState.CurrentState == EConfigurableDeviceDetailsViewModelState.Error);

            PageTitle = Mvx.IoCProvider.Resolve<ILocalisedTextProvider>().Text("RoomActions.RenameRoom", "Rename Room");
        }


        public override void OnInitialized()
        {
            // With no device for this UDN the view goes to NotSupported and neither watcher is
            // created, which is why Dispose null-checks them.
            var device = deviceManager.GetDeviceByUdn(DeviceUdn);

            if(device == null)
            {
                viewModelState.MoveToState(EConfigurableDeviceDetailsViewModelState.NotSupported);
                return;
            }

            Do.Assert(device != null);
            deviceDetailsWatcher = new ConfigurableDeviceWatcher(device, this);
            // The subscription is kept so Dispose can end it; each change arrives at
            // OnRoomNameConfigurationValueChanged.
            roomNameConfigurationWatcher = device.RoomName.SubscribeToChanges(OnRoomNameConfigurationValueChanged);
        }

        public string DeviceUdn => Parameters.DeviceUdn;

        public string StateMessage => viewModelState.StateMessage;

        public EConfigurableDeviceDetailsViewModelState ViewModelState => viewModelState.CurrentState;

        public string DeviceImageUrl
        {
            get => deviceImage;
            private set => SetProperty(ref deviceImage, value);
        }

        public bool IsUsingHighresImage
        {
            get => isUsingHighresImage;
            private set => SetProperty(ref isUsingHighresImage, value);
        }

        public string RoomName
        {
            get => roomName;
            private set => SetProperty(ref roomName, value);
        }

        public string NewRoomName
        {
            get => roomNameConfigurationViewModel.NewValue;
            set => roomNameConfigurationViewModel.NewValue = value;
        }

        public bool IsRoomNameValid => roomNameConfigurationViewModel.IsValid;

        public bool HasRoomNameChanged => roomNameConfigurationViewModel.HasChanged;

        public int MaximumRoomNameLength => roomNameConfigurationViewModel.MaxLength;

        public int MinimumRoomNameLength => roomNameConfigurationViewModel.MinLength;

        public IMvxCommand CommandRetry { get; }

        public IMvxCommand CommandCancel { get; }

        public IMvxCommand CommandSave { get; }

        /// <summary>
        /// Starts from an empty map, so a notification from any sender other than the room-name
        /// view model raises nothing, but Save's can-execute is re-evaluated on every call. For
        /// example, the nested view model raising "IsValid" produces "IsRoomNameValid" here.
        /// </summary>
        public void RaisePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs changedArgs)
        {
            var propertyNameMap = new Dictionary<string, string>();

            if (sender == roomNameConfigurationViewModel)
            {
                propertyNameMap = kRoomPropertyNameMap;
            }

            if (propertyNameMap.TryGetValue(changedArgs.PropertyName, out var raisedPropertyName))
            {
                RaisePropertyChanged(raisedPropertyName);
            }

            CommandSave.RaiseCanExecuteChanged();
        }

        private void OnRoomNameCommitted(string newRoomName)
        {
            var device = deviceManager.GetDeviceByUdn(DeviceUdn);
            
            Do.Assert(device != null);
            // The continuation is LongRunning on the default scheduler because
            // WaitForDeviceToComeBack blocks on the wait handles for up to two timeouts, and this
            // keeps that blocking off the calling thread.
            device.SetRoomName(newRoomName)
                .ContinueWith(WaitForDeviceToComeBack, 
                                CancellationToken.None, 
                                TaskContinuationOptions.LongRunning, 
                                TaskScheduler.Default);
        }

        private void OnViewModelStateChanged(EConfigurableDeviceDetailsViewModelState newState, string stateMessage)
        {
            RaisePropertyChanged(nameof(ViewModelState));
            RaisePropertyChanged(nameof(StateMessage));
            // The commands are null-checked because the state component is created in the
            // constructor before the commands are assigned.
            CommandRetry?.RaiseCanExecuteChanged();
            CommandCancel?.RaiseCanExecuteChanged();
            CommandSave?.RaiseCanExecuteChanged();
        }

        private void OnSaveAndContinue()
        {
            // Busy is entered first so Save is disabled while the commit runs.
            viewModelState.MoveToState(EConfigurableDeviceDetailsViewModelState.Busy);
            Do.Assert(HasRoomNameChanged, "OnSaveAndContinue called when value hasn't changed.");
            Do.Assert(IsRoomNameValid, "OnSaveAndContinue called when value is not valid.");
            
            // The handles are reset before committing so that only availability changes reported
            // from this attempt onward can satisfy the waits.
            deviceAliveWaitHandle.Reset();
            deviceByeByeWaitHandle.Reset();
            roomNameConfigurationViewModel.CommandCommitChanges.Execute();
        }

        /// <summary>
        /// Retry is enabled only in Error and reruns the full save, including the handle reset and
        /// the checks that the name is still changed and valid.
        /// </summary>
        private void OnRetry()
        {
            OnSaveAndContinue();
        }

        /// <summary>
        /// Checks in order whether the commit faulted, then whether the device went away, then
        /// whether it came back, and stops at the first failure. Because the handles are
        /// manual-reset, an availability change reported before a wait begins still counts. Each
        /// wait is bounded by deviceReappearTimeout.
        /// </summary>
        private void WaitForDeviceToComeBack(Task<bool> commitTask)
        {
            if (commitTask.IsFaulted)
            {
                ReportErrorIfNotDisposed("Device reported we failed to set the new room name", commitTask.Exception.GetBaseException());
                return;
            }
           
            // Now we've been accepted, see if the device actually dies...
            if (!deviceByeByeWaitHandle.Wait(deviceReappearTimeout))
            {
                ReportErrorIfNotDisposed("Device unexpectedly did not disappear after renaming it.", null);
                return;
            }

            // And lastly see if the device re-appears...
            if (!deviceAliveWaitHandle.Wait(deviceReappearTimeout))
            {
                ReportErrorIfNotDisposed("Device unexpected did not reappear after renaming it.", null);
                return;
            }

            // Success is applied only if the view model has not been disposed while waiting.
            disposeHandler.WhenNotDisposed(OnRenameSuccessful);
        }

        /// <summary>
        /// Moving to Success disables Save and Retry before the info notification is shown and the
        /// view navigates back.
        /// </summary>
        private void OnRenameSuccessful()
        {
            viewModelState.MoveToState(EConfigurableDeviceDetailsViewModelState.Success);

            var notification = new NotificationBuilder(this,
                                                       textProvider.Text("DeviceDetailsConfiguration.Success","Changes successfully saved."),
                                                       () => store,
                                                       ENotificationPriority.Info,
                                                       ENotificationOptions.None)
                .Build();

            notificationManager.ShowNotification(notification);
            CommandNavigateBack.Execute();
        }

        private void ReportErrorIfNotDisposed(string message, Exception ex)
        {
            // Both logging and the move to Error are skipped once disposed, so a late failure from
            // the background wait cannot touch a closed view.
            disposeHandler.WhenNotDisposed(() =>
            {
                var logWriter = log.With($"ConfigurableDeviceDetailsViewModel~{DeviceUdn}", nameof(ReportErrorIfNotDisposed));
                if (ex != null)
                {
                    // The exception is attached only when one was given, which happens only for a
                    // faulted commit; timeouts log just the message.
                    logWriter.Write(message, ex);

                }
                else
                {
                    logWriter.Write(message);
                }
                
                // Error enables Retry and shows a localized generic message.
                viewModelState.MoveToState(EConfigurableDeviceDetailsViewModelState.Error, textProvider.Text("General.Error","Oops! Something went wrong."));
            });
        }

        /// <summary>
        /// A false report releases the disappear wait and a true report releases the reappear wait;
        /// each handle stays set until the next save resets it.
        /// </summary>
        public void OnDeviceAvailabilityChanged(bool isAvailable)
        {
            if (!isAvailable)
            {
                deviceByeByeWaitHandle.Set();
            }
            else
            {
                deviceAliveWaitHandle.Set();
            }
        }

        public void OnDeviceSupportsConfigurationChanged(bool configurationSupported, EUnsupportedConfigurationReason unsupportedReason)
        {
            // NOP - nothing to do.
        }

        public void OnDeviceDetailsChanged(string udn, string room, string productId, string name, string model, string productImage,
            string productHiresImage, string softwareVersion)
        {
            RoomName = room;
            // A non-empty high-res image wins: a high-res value of "" sets IsUsingHighresImage to
            // false and uses productImage.
            IsUsingHighresImage = !string.IsNullOrEmpty(productHiresImage);
            DeviceImageUrl = IsUsingHighresImage ? productHiresImage : productImage;
        }

        public void OnRoomNameConfigurationValueChanged(string currentName, int minLength, int maxLength, bool needsReboot)
        {
            // The values are bundled into one state so the nested view model updates in a single
            // call, and the changes it raises come back through kRoomPropertyNameMap.
            var state = new StringConfigurationValueState(currentName, minLength, maxLength, needsReboot);
            roomNameConfigurationViewModel.UpdateState(state);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The dispose handler goes first so pending WhenNotDisposed callbacks from a
                // running wait are skipped, and the watchers are null-checked because
                // OnInitialized may not create them.
                disposeHandler.Dispose();
                deviceDetailsWatcher?.Dispose();
                deviceDetailsWatcher = null;
                roomNameConfigurationWatcher?.Dispose();
                roomNameConfigurationWatcher = null;
            }

            base.Dispose(disposing);
        }

        private readonly DisposeHandler disposeHandler;
        private readonly TimeSpan deviceReappearTimeout;
        private readonly INotificationManager notificationManager;
        private readonly IConfigurableDeviceManager deviceManager;
        private readonly ManualResetEventSlim deviceAliveWaitHandle;
        private readonly ManualResetEventSlim deviceByeByeWaitHandle;
        private readonly StringConfigurationValueViewModel roomNameConfigurationViewModel;
        private readonly ViewModelStateComponent<EConfigurableDeviceDetailsViewModelState> viewModelState;
        private string roomName;
        private string deviceImage;
        private bool isUsingHighresImage;
        private IDisposable roomNameConfigurationWatcher;
        private ConfigurableDeviceWatcher deviceDetailsWatcher;
    }
}
