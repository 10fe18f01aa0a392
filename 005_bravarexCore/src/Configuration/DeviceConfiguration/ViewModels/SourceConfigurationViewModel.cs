/*
 * Drives the screen for renaming and hiding one device's sources. OnInitialized looks the device
 * up by UDN and starts two watchers. Their callbacks add, remove and update one
 * ConfigurableSourceViewModel per source system name, kept in a case-insensitive sorted list.
 * Edits in those children re-evaluate the save command. Saving makes each changed child commit,
 * which queues device tasks here; it then waits for all of them on a pool thread and moves to
 * Error, or to Success with a notification and a navigation back. A state component holds the
 * screen state, such as Busy or Error, together with a message for the view.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using teldaBex.DeviceConfiguration;
using MvvmCross;
using MvvmCross.Commands;
using CyreTro.Os.App;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Configuration.DeviceConfiguration.Watchers;
using Core.Common.Notifications;
using meldaTo;
using ConfigurableDeviceWatcher = bravarex.Core.Configuration.DeviceConfiguration.Watchers.ConfigurableDeviceWatcher;

namespace bravarex.Core.Configuration.DeviceConfiguration.ViewModels
{
    /// <summary>
    /// Navigation parameters carrying the UDN of the device whose sources are being configured.
    /// </summary>
    internal class SourceConfigurationViewModelParams : BravarexViewModelParams, ISourceConfigurationViewModelParams
    {
        public SourceConfigurationViewModelParams(string sourceHandler, string routeSegment, string deviceUdn)
            : base(sourceHandler, routeSegment)
        {
            this.DeviceUdn = deviceUdn;
        }

        public string DeviceUdn { get; }
    }

    public class SourceConfigurationViewModel
        : BravarexViewModelBase<ISourceConfigurationViewModelParams>,
            ISourceConfigurationViewModel,
            ConfigurableDeviceWatcher.IChangeDelegate,
            SourceConfigurationWatcher.IChangeDelegate
    {
        /// <summary>
        /// Comparer class used to hold sources alphabetically in the SortedList (case-insensitive)
        /// </summary>
        private class SourceNameSorter : IComparer<string>
        {
            /// <summary>
            /// Because the comparison ignores case, system names that differ only in case count as
            /// the same key, and adding the second one to the SortedList throws.
            /// </summary>
            public int Compare(string x, string y)
            {
                return StringComparer.OrdinalIgnoreCase.Compare(x, y);
            }
        }

        private readonly IWatchableThread thread;
        private readonly DisposeHandler disposeHandler;
        /// <summary>
        /// Filled synchronously by the children's commit callbacks during OnSaveAndFinish, then
        /// awaited as a group.
        /// </summary>
        private readonly List<Task<bool>> outstandingTasks;

        private readonly IConfigurableDeviceManager deviceManager;
        private readonly ViewModelStateComponent<ESourceConfigurationViewModelState> viewModelState;
        private readonly INotificationManager notificationManager;

        /// <summary>
        /// Keyed by source system name and kept in case-insensitive name order, which is the order
        /// Sources exposes.
        /// </summary>
        private readonly SortedList<string, ConfigurableSourceViewModel> sourceList;

        private string deviceImage;
        private bool isUsingHiresProductImage;

        // Watchers
        private ConfigurableDeviceWatcher deviceDetailsWatcher;
        private SourceConfigurationWatcher sourceConfigurationWatcher;
        private IConfigurableDevice device;

        /// <summary>
        /// The device manager can be passed in; otherwise it comes from the IoC container. The
        /// screen starts in the List state, and saving is enabled only while HaveAnySourcesChanged
        /// holds.
        /// </summary>
        internal SourceConfigurationViewModel(IConfigurableDeviceManager deviceManager = null)
        {
            this.thread = Mvx.IoCProvider.Resolve<IWatchableThread>();
            this.notificationManager = Mvx.IoCProvider.Resolve<INotificationManager>();
            this.deviceManager = deviceManager ?? Mvx.IoCProvider.Resolve<IConfigurableDeviceManager>();
            this.disposeHandler = new DisposeHandler();
            this.outstandingTasks = new List<Task<bool>>();
            this.sourceList = new SortedList<string, ConfigurableSourceViewModel>(new SourceNameSorter());
            this.viewModelState = new ViewModelStateComponent<ESourceConfigurationViewModelState>(ESourceConfigurationViewModelState.List, this.OnViewModelStateChanged);

            this.CommandSave = new MvxCommand(OnSaveAndFinish, HaveAnySourcesChanged);
            this.CommandCancel = CommandNavigateBack;
            this.CommandCloseOpenActions = new MvxCommand(() => NavigationService.ClearOpenActions(SourceHandler));
            this.PageTitle = Mvx.IoCProvider.Resolve<ILocalisedTextProvider>().Text("RoomActions.SourceConfiguration", "Configure Sources");
        }

        #region BaseClass overloads

        public override void OnInitialized()
        {
            // Acquire a singleton Device wrapper
            this.device = this.deviceManager.GetDeviceByUdn(this.DeviceUdn);

            // Without a device no watchers start, so the source list stays empty and the screen
            // shows the error message.
            if (this.device != null)
            {
                // Watch the device
                this.deviceDetailsWatcher = new ConfigurableDeviceWatcher(this.device, this);
                this.sourceConfigurationWatcher = new SourceConfigurationWatcher(this.device, this.thread, this);
            }
            else
            {
                // Device missing
                this.viewModelState.MoveToState(ESourceConfigurationViewModelState.Error, this.textProvider.Text("General.Error", "Oops! Something went wrong."));
            }
        }

        #endregion

        #region instance properties

        public string DeviceUdn => Parameters.DeviceUdn;

        public string DeviceImageUrl
        {
            get => this.deviceImage;
            private set => SetProperty(ref this.deviceImage, value);
        }

        public bool IsUsingHiresProductImage
        {
            get => this.isUsingHiresProductImage;
            private set => SetProperty(ref this.isUsingHiresProductImage, value);
        }

        public string StateMessage => viewModelState.StateMessage;

        public ESourceConfigurationViewModelState ViewModelState => viewModelState.CurrentState;

        public IReadOnlyList<IConfigurableSourceViewModel> Sources
        {
            get
            {
                // Each read returns a new copy in sorted order, so callers never hold the internal
                // list, and a re-read after a change gives a fresh instance.
                var newList = new List<IConfigurableSourceViewModel>(this.sourceList.Count);
                newList.AddRange(this.sourceList.Values);
                return newList;
            }
        }

        #endregion

        #region Commands

        public IMvxCommand CommandRetry { get; }
        public IMvxCommand CommandCancel { get; }
        public IMvxCommand CommandSave { get; }
        public IMvxCommand CommandCloseOpenActions { get; }

        private void OnViewModelStateChanged(ESourceConfigurationViewModelState newState, string message)
        {
            // The arguments are unused; the view re-reads both values from the state component.
            RaisePropertyChanged(nameof(this.StateMessage));
            RaisePropertyChanged(nameof(this.ViewModelState));
        }

        #endregion

        #region Edit Handlers

        private void OnNameCommitted(string systemName, string newName)
        {
            // Runs inside a child's commit during OnSaveAndFinish. The task is only stored here
            // and is awaited there.
            this.outstandingTasks.Add(this.device.SetSourceName(systemName, newName));
        }

        private void OnVisibilityCommitted(string systemName, bool isVisible)
        {
            this.outstandingTasks.Add(this.device.SetSourceVisibility(systemName, isVisible));
        }
        
        private void OnSourceNameOrVisibilityChanged()
        {
            this.CommandSave.RaiseCanExecuteChanged();
        }
        
        #endregion

        #region Save Changes

        /// <summary>
        /// Example: with A unchanged and B's visibility changed, and both names valid, the result
        /// is true. Any invalid name gives false even if other sources changed, and an empty list
        /// gives false. A source whose name state has not arrived yet still reports IsNameValid
        /// false, which blocks saving.
        /// </summary>
        private bool HaveAnySourcesChanged()
        {
            var sourcesChanged = false;

            // Disallow saving if any source name is invalid
            foreach (var sourceViewModel in this.sourceList.Values)
            {
                if (!sourceViewModel.IsNameValid)
                    return false;

                sourcesChanged |= sourceViewModel.HasNameChanged || sourceViewModel.HasVisibilityChanged;
            }

            return sourcesChanged;
        }

        private void OnSaveAndFinish()
        {
            this.viewModelState.MoveToState(ESourceConfigurationViewModelState.Busy);
            // Clears tasks from a previous save so WhenAll waits only on this save's requests.
            this.outstandingTasks.Clear();
            
            foreach (var sourceViewModel in this.sourceList.Values)
            {
                // Each child commits only the parts that changed, and its name only when valid, so
                // fewer tasks than changed sources can be added.
                if (sourceViewModel.HasNameChanged || sourceViewModel.HasVisibilityChanged)
                    sourceViewModel.CommandSaveChanges.Execute();
            }
            
            // With no tasks, WhenAll completes at once and the success path runs. The continuation
            // runs whatever the outcome and reaches OnTasksFinished on a thread-pool thread.
            Task.WhenAll(this.outstandingTasks.ToArray()).ContinueWith(this.OnTasksFinished);
        }

        /// <summary>
        /// All our outstanding tasks should have completed
        /// Figure out if any of them failed and either alert the user OR tell the user we're done
        /// </summary>
        private void OnTasksFinished(Task t)
        {
            // ContinueWith finishes on a Threadpool
            this.disposeHandler.WhenNotDisposed(() =>
            {
                // WhenAll reports faulted if any task faulted, and canceled only when none faulted
                // but at least one was canceled, so this order handles each outcome once.
                if (t.IsCanceled)
                {
                    this.log.With($"ConfigurableDeviceDetailsViewModel~{this.DeviceUdn}", nameof(OnTasksFinished))
                        .Write("One or more of the operations were cancelled");
                    this.viewModelState.MoveToState(ESourceConfigurationViewModelState.Error, this.textProvider.Text("General.Error", "Oops! Something went wrong."));
                }
                else if (t.IsFaulted)
                {
                    // GetBaseException unwraps the AggregateException to the first underlying
                    // failure for the log.
                    this.log.With($"ConfigurableDeviceDetailsViewModel~{this.DeviceUdn}", nameof(OnTasksFinished))
                        .Write("One or more of the operations failed", t.Exception.GetBaseException());
                    this.viewModelState.MoveToState(ESourceConfigurationViewModelState.Error, this.textProvider.Text("General.Error", "Oops! Something went wrong."));
                }
                else
                {
                    this.viewModelState.MoveToState(ESourceConfigurationViewModelState.Success);

                    // On success a confirmation notification is built from localised text and
                    // shown, and then the screen navigates back.
                    var builder = new NotificationBuilder(this,
                        textProvider.Text("DeviceSourceConfiguration.Success", "Changes successfully saved."),
                        () => this.store, ENotificationPriority.Info, ENotificationOptions.None);

                    this.notificationManager.ShowNotification(builder.Build());
                    this.CommandNavigateBack.Execute();
                }
            });

        }

        #endregion

        #region IDeviceDetailsWatcherDelegate

        /// <summary>
        /// The availability state of the device changed
        /// </summary>
        public void OnDeviceAvailabilityChanged(bool isAvailable)
        {
            // N/a. We don't care about device availability.
        }

        /// <summary>
        /// Device's "supports configuration" state changed.
        /// </summary>
        public void OnDeviceSupportsConfigurationChanged(bool configurationSupported, EUnsupportedConfigurationReason unsupportedReason)
        {
        }

        public void OnDeviceDetailsChanged(
            string udn,
            string room,
            string productId,
            string name,
            string model,
            string productImage,
            string productHiresImage,
            string softwareVersion)
        {
            // The flag is set first because the URL choice reads it. For example, an empty hi-res
            // image gives false and falls back to the standard product image.
            IsUsingHiresProductImage = !string.IsNullOrEmpty(productHiresImage);
            DeviceImageUrl = IsUsingHiresProductImage ? productHiresImage : productImage;
        }

        #endregion

        #region SourcesWatcher.IChangeDelegate

        private void OnSourceListChanged()
        {
            RaisePropertyChanged(nameof(this.Sources));
            // Adding or removing a source can change whether any source has a pending change, so
            // saving is re-checked.
            this.CommandSave.RaiseCanExecuteChanged();
        }

        public void OnNumberOfSourcesChanged(int sourceCount)
        {
            // No-op...
        }

        public void OnSourceAdded(string systemName, string type)
        {
            Do.Assert(!this.sourceList.ContainsKey(systemName));

            // The new child has no state until its configuration callbacks arrive, so its name
            // reads as invalid and its visibility as hidden until then.
            var sourceVm = new ConfigurableSourceViewModel(this.DeviceUdn, type, systemName,
                this.OnSourceNameOrVisibilityChanged,
                this.OnNameCommitted, this.OnVisibilityCommitted);
            
            sourceList.Add(systemName, sourceVm);
            OnSourceListChanged();
        }

        public void OnSourceRemoved(string systemName)
        {
            Do.Assert(this.sourceList.ContainsKey(systemName));
            // Removing a source also drops any unsaved edits made to it.
            sourceList.Remove(systemName);
            this.OnSourceListChanged();
        }

        public void OnSourceNameConfigurationChanged(string systemName, string type, string currentName, int minLength, int maxLength, bool requiresReboot)
        {
            Do.DebugAssert(sourceList.ContainsKey(systemName), "SourceVM should be present");
            // The SortedList indexer throws KeyNotFoundException when the system name has not been
            // added.
            this.sourceList[systemName].OnNameConfigurationChanged(currentName, minLength, maxLength, requiresReboot);
        }

        public void OnSourceVisibilityConfigurationChanged(string systemName, string type, int currentValue, IReadOnlyList<int> allowedValues, bool requiresReboot)
        {
            Do.DebugAssert(sourceList.ContainsKey(systemName), "SourceVM should be present");
            this.sourceList[systemName].OnVisibilityConfigurationChanged(currentValue, allowedValues, requiresReboot);
        }

        #endregion

        /// <summary>
        /// Callback for when MvvmCross determines the VM needs to be destroyed
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposal is recorded before anything is torn down, so the WhenNotDisposed guard
                // in OnTasksFinished can see it before the task list, watchers and sources are
                // cleared.
                this.disposeHandler.Dispose(); // must be first
                this.outstandingTasks.Clear();

                // dispose of the watcher
                this.deviceDetailsWatcher?.Dispose();
                this.deviceDetailsWatcher = null;

                this.sourceConfigurationWatcher?.Dispose();
                this.sourceConfigurationWatcher = null;

                this.sourceList.Clear();
            }

            base.Dispose(disposing);
        }
    }
}
