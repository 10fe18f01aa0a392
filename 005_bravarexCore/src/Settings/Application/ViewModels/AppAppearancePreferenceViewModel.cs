/*
 * Settings page for choosing the app appearance: light, dark or automatic. The constructor
 * subscribes to the appearance preference in the store and rebuilds the three option view models
 * each time it changes, passing the current preference to each one. Choosing an option dispatches
 * SetAppAppearancePreference and navigates back. The stored change then returns through the
 * subscription to refresh the list. Dispose ends that subscription.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;

using bravarex.Core.Common.ViewModels;
using bravarex.Core.Settings.Store;

using MvvmCross.Commands;

using CyreTro.Os.App;

using Redux;

namespace bravarex.Core.Settings.Application.ViewModels
{
    public class AppAppearancePreferenceViewModel : MoreViewModelBase<DefaultViewModelParams>,
                                                    ISettingsPreferencesViewModel<EAppAppearancePreference>
    {
        // Public API
        public IReadOnlyList<ISettingsPreferenceViewModel<EAppAppearancePreference>> Preferences
        {
            get { return preferences; }
            private set { SetProperty(ref preferences, value); }
        }

        public IMvxCommand<ISettingsPreferenceViewModel<EAppAppearancePreference>> CommandSetNewPreference { get; private set; }

        // internals
        private IReadOnlyList<ISettingsPreferenceViewModel<EAppAppearancePreference>> preferences;
        /// <summary>
        /// Kept so Dispose can end the store subscription; it is set to null once disposed.
        /// </summary>
        private IDisposable storeSubscription;

        public AppAppearancePreferenceViewModel()
        {
            // DistinctUntilChanged drops repeated values, so the list is rebuilt only when the
            // preference itself changes, not on every unrelated store update.
            storeSubscription = store
                .Select(state => state.Settings.AppAppearancePreference)
                .DistinctUntilChanged()
                .Subscribe((pref) =>
                {
                    UpdateViewModel(pref);
                });

            // Public API
            CommandSetNewPreference = new MvxCommand<ISettingsPreferenceViewModel<EAppAppearancePreference>>((vm) =>
            {
                // Dispatches the chosen option's value and then navigates back; the list is
                // rebuilt by the store subscription, not here. The canExecute delegate reports
                // false for a null option.
                store.Dispatch(new SetAppAppearancePreference(vm.Preference));
                CommandNavigateBack.Execute();
            },
            (vm) => vm != null);

            PageTitle = textProvider.Text("Settings.AppAppearance.Title", "App Theme Preference");
        }

        private void UpdateViewModel(EAppAppearancePreference newPreference)
        {
            // Lookups and construction run inside try, so a failure is logged. Preferences keeps
            // its previous list because it is assigned only after all three options are built.
            try
            {
                string lightDescription = textProvider.Text("Settings.AppAppearance.Light.Description", "Light appearance.");
                var lightVM = new SettingsPreferenceViewModel<EAppAppearancePreference>(
                    EAppAppearancePreference.Light,
                    lightDescription,
                    newPreference);

                string darkDescription = textProvider.Text("Settings.AppAppearance.Dark.Description", "Dark appearance.");
                var darkVM = new SettingsPreferenceViewModel<EAppAppearancePreference>(
                    EAppAppearancePreference.Dark,
                    darkDescription,
                    newPreference);

                string automaticDescription = textProvider.Text("Settings.AppAppearance.Automatic.Description", "Velora will follow the appearance setting of your device.");
                var automaticVM = new SettingsPreferenceViewModel<EAppAppearancePreference>(
                    EAppAppearancePreference.Automatic,
                    automaticDescription,
                    newPreference);

                // Sets the display order of the options: light, dark, automatic. Assigning through
                // the property raises one change notification for the whole list.
                Preferences = new List<ISettingsPreferenceViewModel<EAppAppearancePreference>>
                {
                    lightVM,
                    darkVM,
                    automaticVM
                };
            }
            catch (Exception e)
            {
                log.With("AppAppearancePreferenceViewModel", "Theme preference subscription").Write("Store subscription threw exception.", e);
            }
        }

        public override void OnInitialized()
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                storeSubscription.Dispose();
                storeSubscription = null;
            }
        }
    }
}
