/*
 * Settings page for choosing the auto-lock preference: always, whilst charging or never. The
 * constructor subscribes to the auto-lock value in the store and rebuilds the three option view
 * models whenever it changes. Picking an option dispatches SetAutoLockPreference and navigates
 * back, and the new value returns through the subscription to refresh the list. Dispose ends the
 * subscription before the base class is disposed.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;

using Redux;

using meldaTo;

using CyreTro.Os.App;

using bravarex.Core.Common.ViewModels;
using bravarex.Core.Settings.Store;

using MvvmCross.Commands;

namespace bravarex.Core.Settings.Application.ViewModels
{
    public class AutoLockPreferenceSelectionViewModel : MoreViewModelBase<DefaultViewModelParams>, ISettingsPreferencesViewModel<EAutoLockPreference>
    {
        private IDisposable storeSubscription;
        private IReadOnlyList<ISettingsPreferenceViewModel<EAutoLockPreference>> preferences;

        public AutoLockPreferenceSelectionViewModel()
        {
            // DistinctUntilChanged suppresses repeats, so the list is rebuilt only when the stored
            // auto-lock value itself changes.
            storeSubscription = store
                .Select(state => state.Settings.AutoLockPreference)
                .DistinctUntilChanged()
                .Subscribe((currentAutoLockPreference) => UpdateViewModel(currentAutoLockPreference));

            // The canExecute delegate reports false for a null option. The option's Preference
            // value is dispatched, not the view model itself.
            CommandSetNewPreference = new MvxCommand<ISettingsPreferenceViewModel<EAutoLockPreference>>((newPrefVm) =>
            {
                EAutoLockPreference preference = newPrefVm.Preference;
                store.Dispatch(new SetAutoLockPreference(preference));
                CommandNavigateBack.Execute();
            }, newPrefVm => newPrefVm != null);

            PageTitle = textProvider.Text("Settings.Application.AutolockPreference", "Autolock Preference");
        }

        public override void OnInitialized()
        {
        }

        public IReadOnlyList<ISettingsPreferenceViewModel<EAutoLockPreference>> Preferences
        {
            get { return preferences; }
            private set { SetProperty(ref preferences, value); }
        }

        public IMvxCommand<ISettingsPreferenceViewModel<EAutoLockPreference>> CommandSetNewPreference { get; private set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The null-conditional call plus the reset to null mean a second Dispose call does
                // not dispose the subscription again.
                storeSubscription?.Dispose();
                storeSubscription = null;
            }

            base.Dispose(disposing);
        }

        private void UpdateViewModel(EAutoLockPreference currentAutoLockPreference)
        {
            // A failure while building the list is logged, and Preferences keeps its previous
            // value because it is assigned only after CreateNewPreferenceViewModels returns.
            try
            {
                Preferences = CreateNewPreferenceViewModels(currentAutoLockPreference);
            }
            catch (Exception e)
            {
                MvvmCross.Mvx.IoCProvider.Resolve<ILog>().With("AutoLockPreferenceSelectionViewModel", "UpdateViewModel").Write("Store subscription failed.", e);
            }
        }

        /// <summary>
        /// Builds one option per value in a fixed order: always, whilst charging, never. Each
        /// option is also given the current preference.
        /// </summary>
        private IReadOnlyList<ISettingsPreferenceViewModel<EAutoLockPreference>> CreateNewPreferenceViewModels(EAutoLockPreference currentPreference)
        {
            var newPreferences = new List<ISettingsPreferenceViewModel<EAutoLockPreference>>();
            var alwaysDescription = textProvider.Text($"Settings.AutoLock.Always.Description", "Always Autolock description");
            newPreferences.Add(new SettingsPreferenceViewModel<EAutoLockPreference>(EAutoLockPreference.Always, alwaysDescription, currentPreference));

            var wcDescription = textProvider.Text($"Settings.AutoLock.WhilstCharging.Description", "Whilst Charging Autolock description");
            newPreferences.Add(new SettingsPreferenceViewModel<EAutoLockPreference>(EAutoLockPreference.WhilstCharging, wcDescription, currentPreference));

            var neverDescription = textProvider.Text($"Settings.AutoLock.Never.Description", "Never Autolock description");
            newPreferences.Add(new SettingsPreferenceViewModel<EAutoLockPreference>(EAutoLockPreference.Never, neverDescription, currentPreference));

            return newPreferences;
        }
    }
}
