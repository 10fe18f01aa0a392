/*
 * Settings page for choosing the default play mode: play now or play from here. The constructor
 * subscribes to the default play mode in the store and rebuilds the two option view models when it
 * changes. Selecting one dispatches SetDefaultPlayModePreference with its value and navigates
 * back, leaving the refresh to the subscription. Dispose ends the subscription before disposing
 * the base class.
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
    public class DefaultPlayModePreferenceSelectionViewModel : MoreViewModelBase<DefaultViewModelParams>, ISettingsPreferencesViewModel<EDefaultPlayModePreference>
    {
        private IDisposable storeSubscription;
        private IReadOnlyList<ISettingsPreferenceViewModel<EDefaultPlayModePreference>> preferences;

        public DefaultPlayModePreferenceSelectionViewModel()
        {
            // DistinctUntilChanged means repeated emissions of the same mode neither rebuild the
            // list nor raise a change notification.
            storeSubscription = store
                .Select(state => state.Settings.DefaultPlayModePreference)
                .DistinctUntilChanged()
                .Subscribe(currentPlayModePreference => UpdateViewModel(currentPlayModePreference));

            // The canExecute delegate is false for a null option. Otherwise the option's
            // Preference is dispatched, and only then does the page navigate back.
            CommandSetNewPreference = new MvxCommand<ISettingsPreferenceViewModel<EDefaultPlayModePreference>>((newPrefVm) =>
            {
                EDefaultPlayModePreference preference = newPrefVm.Preference;
                store.Dispatch(new SetDefaultPlayModePreference(preference));
                CommandNavigateBack.Execute();
            }, newPrefVm => newPrefVm != null);

            PageTitle = textProvider.Text("Settings.Application.DefaultPlayModePreference", "Default Play Mode Preference");
        }

        public override void OnInitialized()
        {
        }

        public IReadOnlyList<ISettingsPreferenceViewModel<EDefaultPlayModePreference>> Preferences
        {
            get { return preferences; }
            private set { SetProperty(ref preferences, value); }
        }

        public IMvxCommand<ISettingsPreferenceViewModel<EDefaultPlayModePreference>> CommandSetNewPreference { get; private set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Reset to null so that a repeated Dispose call skips disposing the subscription
                // again.
                storeSubscription?.Dispose();
                storeSubscription = null;
            }

            base.Dispose(disposing);
        }

        private void UpdateViewModel(EDefaultPlayModePreference currentPlayModePreference)
        {
            // A build failure is logged, and the previous Preferences list stays because the
            // property is assigned only after construction succeeds.
            try
            {
                Preferences = CreateNewPreferenceViewModels(currentPlayModePreference);
            }
            catch (Exception e)
            {
                MvvmCross.Mvx.IoCProvider.Resolve<ILog>().With("DefaultPlayModePreferenceSelectionViewModel", "UpdateViewModel").Write("Store subscription failed.", e);
            }
        }

        /// <summary>
        /// Returns exactly two options, play now then play from here, each paired with the current
        /// mode.
        /// </summary>
        private IReadOnlyList<ISettingsPreferenceViewModel<EDefaultPlayModePreference>> CreateNewPreferenceViewModels(EDefaultPlayModePreference currentPreference)
        {
            var newPreferences = new List<ISettingsPreferenceViewModel<EDefaultPlayModePreference>>();

            var playNowDescription = textProvider.Text($"Settings.DefaultPlayMode.PlayNow.Description", "Plays the chosen track only.");
            newPreferences.Add(new SettingsPreferenceViewModel<EDefaultPlayModePreference>(EDefaultPlayModePreference.PlayNow, playNowDescription, currentPreference));

            var playFromHereDescription = textProvider.Text($"Settings.DefaultPlayMode.PlayFromHere.Description", "Clears the queue and plays the chosen track, followed by the rest of the collection.");
            newPreferences.Add(new SettingsPreferenceViewModel<EDefaultPlayModePreference>(EDefaultPlayModePreference.PlayFromHere, playFromHereDescription, currentPreference));

            return newPreferences;
        }
    }
}
