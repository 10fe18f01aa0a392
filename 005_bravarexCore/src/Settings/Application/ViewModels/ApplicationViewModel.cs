/*
 * Main application settings page. It mirrors the settings slice of the store into bindable
 * properties and exposes commands that either toggle a flag or open a sub-page. The constructor
 * subscribes to the store and copies every field into the properties through UpdateViewModel
 * whenever the settings object changes. Toggle commands dispatch an action carrying the negation
 * of the current property value, and the new value appears only after the store emits again.
 * Navigation commands open pages under "More" by key. Dispose ends the subscription.
 */
using System;
using System.Reactive.Linq;

using bravarex.Core.Common.ViewModels;
using bravarex.Core.Settings.Store;

using MvvmCross.Commands;

using meldaTo;

using CyreTro.Os.App;

using Redux;

namespace bravarex.Core.Settings.Application.ViewModels
{
    public class ApplicationViewModel :
        MoreViewModelBase<ApplicationViewModelParams>, IApplicationViewModel
    {
        private readonly IDisposable storeSubscription;

        private bool rootOnReselect;
        private bool verboseImageLogging;
        private string currentSubnetName;
        private string preferredSubnetName;
        private EAutoLockPreference autoLockPreference;
        private bool physicalVolumeButtonsControlDSMVolume;
        private EAdaptiveLayoutPreference currentUpnpLayoutPreference;
        private EDefaultPlayModePreference defaultPlayModePreference;
        private EAppAppearancePreference currentAppAppearancePreference;

        public ApplicationViewModel()
        {
            // Subnet names start empty, so bindings see a string before the first store update
            // arrives.
            preferredSubnetName = string.Empty;
            currentSubnetName = string.Empty;

            // Emissions are filtered through a wrapper around state.Settings. Store updates that
            // change other parts of the app state but leave the wrapped settings equal are
            // skipped. When an update passes, every field is refreshed.
            storeSubscription = store
               .DistinctUntilChanged(state => new Utility.ReferenceWrapper<SettingsState>(state.Settings))
               .Subscribe(state =>
               {
                   // UpdateViewModel errors are caught and only their message is logged, so the
                   // exception does not escape the subscription callback. Properties set before
                   // the failure keep their new values.
                   try
                   {
                       UpdateViewModel(state.Settings);
                   }
                   catch (Exception e)
                   {
                       MvvmCross.Mvx.IoCProvider.Resolve<ILog>().With("ApplicationViewModel", "ctr()").Write("Subscribe error", e.Message);
                   }
               });

            // The text provider here, and the log in the handler above, are resolved from the
            // MvvmCross IoC container at the point of use.
            PageTitle = MvvmCross.Mvx.IoCProvider.Resolve<ILocalisedTextProvider>().Text("Settings.Application.Settings", "Application Settings");
            // Each toggle sends the negation of the bound property. Example: when RootOnReselect
            // is false, SetRootOnReselect(true) is dispatched, and the property becomes true only
            // when the store emits the updated settings.
            CommandToggleReselectRoot = new MvxCommand(() => store.Dispatch(new SetRootOnReselect(!RootOnReselect)));
            CommandTogglePhysicalVolumeButtonsControlDSMVolume = new MvxCommand(() => store.Dispatch(new SetPhysicalButtonsControlDSMVolume(!PhysicalVolumeButtonsControlDSMVolume)));
            CommandToggleVerboseImageLogging = new MvxCommand(() => store.Dispatch(new SetVerboseImageLogging(!VerboseImageLogging)));
            // ClearImageCache carries no value; its effect depends on whatever handles the action.
            CommandClearImageCache = new MvxCommand(() => store.Dispatch(new ClearImageCache()));
            // These commands only navigate under "More" with a page key; they change no state
            // here.
            CommandSetPreferredSubnet = new MvxCommand(() => NavigationService.NavigateInto("More", "preferredsubnet"));
            CommandSetCurrentSubnet = new MvxCommand(() => NavigationService.NavigateInto("More", "currentsubnet"));
            CommandSetNewAutoLockPreference = new MvxCommand(() => NavigationService.NavigateInto("More", "autoLock"));
            CommandSetUpnpLayoutPreference = new MvxCommand(() => NavigationService.NavigateInto("More", "upnpLayout"));
            CommandSetPlayModePreference = new MvxCommand(() => NavigationService.NavigateInto("More", "defaultPlayMode"));
            CommandSetPlayModePreference = new MvxCommand(() => NavigationService.NavigateInto("More", "defaultPlayMode"));
            CommandSetAppAppearancePreference = new MvxCommand(() => NavigationService.NavigateInto("More", "appAppearance"));
        }

        public override void OnInitialized()
        {
       }

        // Properties.
        public bool RootOnReselect
        {
            get { return rootOnReselect; }
            private set { SetProperty(ref rootOnReselect, value); }
        }

        public bool VerboseImageLogging
        {
            get { return verboseImageLogging; }
            private set { SetProperty(ref verboseImageLogging, value); }
        }

        public bool PhysicalVolumeButtonsControlDSMVolume
        {
            get { return physicalVolumeButtonsControlDSMVolume; }
            private set { SetProperty(ref physicalVolumeButtonsControlDSMVolume, value); }
        }

        public string PreferredSubnet
        {
            get { return preferredSubnetName; }
            private set { SetProperty(ref preferredSubnetName, value); }
        }

        public string CurrentSubnet
        {
            get { return currentSubnetName; }
            private set { SetProperty(ref currentSubnetName, value); }
        }

        public EAutoLockPreference CurrentAutoLockPreference
        {
            get { return autoLockPreference; }
            private set { SetProperty(ref autoLockPreference, value); }
        }

        public EAdaptiveLayoutPreference CurrentUpnpLayoutPreference
        {
            get { return currentUpnpLayoutPreference; }
            private set { SetProperty(ref currentUpnpLayoutPreference, value); }
        }

        public EDefaultPlayModePreference CurrentDefaultPlayModePreference
        {
            get { return defaultPlayModePreference; }
            private set { SetProperty(ref defaultPlayModePreference, value); }
        }

        public EAppAppearancePreference CurrentAppAppearancePreference
        {
            get { return currentAppAppearancePreference; }
            private set { SetProperty(ref currentAppAppearancePreference, value); }
        }

        /// <summary>
        /// Read from the navigation parameters on each access.
        /// </summary>
        public bool PresentedFromMainView => Parameters.PresentedFromMainView;

        // Public API
        public IMvxCommand CommandToggleVerboseImageLogging { get; }
        public IMvxCommand CommandTogglePhysicalVolumeButtonsControlDSMVolume { get; }
        public IMvxCommand CommandClearImageCache { get; }
        public IMvxCommand CommandToggleReselectRoot { get; }
        public IMvxCommand CommandSetPreferredSubnet { get; }
        public IMvxCommand CommandSetCurrentSubnet { get; }
        public IMvxCommand CommandSetNewAutoLockPreference { get; }
        public IMvxCommand CommandSetUpnpLayoutPreference { get; }
        public IMvxCommand CommandSetPlayModePreference { get; }
        public IMvxCommand CommandSetAppAppearancePreference { get; }

        // Internals
        private void UpdateViewModel(SettingsState settingsState)
        {
            RootOnReselect = settingsState.RootOnReselect;
            VerboseImageLogging = settingsState.VerboseImageLogging;
            PhysicalVolumeButtonsControlDSMVolume = settingsState.PhysicalVolumeButtonsControlDSMVolume;
            PreferredSubnet = settingsState.PreferredSubnet.Name;
            CurrentSubnet = settingsState.CurrentSubnet.Name;
            CurrentAutoLockPreference = settingsState.AutoLockPreference;
            CurrentUpnpLayoutPreference = settingsState.UpnpLayoutPreference;
            CurrentDefaultPlayModePreference = settingsState.DefaultPlayModePreference;
            CurrentAppAppearancePreference = settingsState.AppAppearancePreference;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Base disposal runs before the subscription is ended.
            if (disposing && storeSubscription != null)
                storeSubscription.Dispose();
        }
    }
}
