/*
 * Offers two UPnP layout options, manual and automatic, and marks the one currently stored in
 * settings. A store subscription rebuilds both option view models whenever it emits. Choosing an
 * option dispatches the new preference and navigates back. The subscription is disposed with the
 * view model.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using MvvmCross.Commands;
using bravarex.Core.Common.ViewModels;
using bravarex.Core.Settings.Store;

namespace bravarex.Core.Settings.Application.ViewModels
{
    public class UpnpLayoutPreferencesViewModel : MoreViewModelBase<DefaultViewModelParams>, ISettingsPreferencesViewModel<EAdaptiveLayoutPreference>
    {
        private IReadOnlyList<ISettingsPreferenceViewModel<EAdaptiveLayoutPreference>> preferences;
        private IDisposable storeSubscription;

        public UpnpLayoutPreferencesViewModel()
        {
            storeSubscription = store
                .DistinctUntilChanged()
                .Select(store => store.Settings.UpnpLayoutPreference)
                .Subscribe(pref => UpdateViewModel(pref));

            DescriptionHeader = textProvider.Text("Settings.UpnpViewLayoutPreference.Description", "Select a preference for switching between grid and list layouts when browsing UPnP media servers.");
            CommandSetNewPreference = new MvxCommand<ISettingsPreferenceViewModel<EAdaptiveLayoutPreference>>(prefVm =>
            {
                store.Dispatch(new SetUpnpLayoutPreference(prefVm.Preference));
                CommandNavigateBack.Execute();
            },
            prefVm => prefVm != null);
            PageTitle = textProvider.Text("Settings.Application.UpnpLayoutPreferences", "Layout Preferences");
        }

        public string DescriptionHeader { get; private set; }
        public IMvxCommand<ISettingsPreferenceViewModel<EAdaptiveLayoutPreference>> CommandSetNewPreference { get; private set; }

        public IReadOnlyList<ISettingsPreferenceViewModel<EAdaptiveLayoutPreference>> Preferences
        {
            get { return preferences; }
            private set { SetProperty(ref preferences, value); }
        }

        /// <summary>
        /// Builds the options in a fixed order, manual then automatic. Each compares itself with
        /// the stored preference to set IsSelected.
        /// </summary>
        void UpdateViewModel(EAdaptiveLayoutPreference preference)
        {
            try
            {
                var manualDescription = textProvider.Text("Settings.UpnpViewLayoutPreference.Manual.Description", "A layout switching button will display in the navigation bar and your preference will be retained whilst browsing.");
                var manual = new SettingsPreferenceViewModel<EAdaptiveLayoutPreference>(EAdaptiveLayoutPreference.Manual, manualDescription, preference);

                var automaticDescription = textProvider.Text("Settings.UpnpViewLayoutPreference.Automatic.Description", "Contoso will attempt to determine the most suitable layout style for the content being displayed. The layout can still be toggled via the layout switching button.");
                var automatic = new SettingsPreferenceViewModel<EAdaptiveLayoutPreference>(EAdaptiveLayoutPreference.Automatic, automaticDescription, preference);

                // A new list reference each time makes SetProperty notify bindings on every
                // rebuild.
                Preferences = new List<ISettingsPreferenceViewModel<EAdaptiveLayoutPreference>> { manual, automatic };
            }
            catch (Exception e)
            {
                // Errors are caught here rather than in the subscription, so a failure is logged
                // and leaves the previous Preferences in place.
                log.With(nameof(UpnpLayoutPreferencesViewModel), "Manual/Auto layout preference subscription")
                    .Write("Store subscription threw exception.", e);
            }
        }
        public override void OnInitialized()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Null-checked and cleared so that a second Dispose call does nothing.
                storeSubscription?.Dispose();
                storeSubscription = null;
            }
            base.Dispose(disposing);
        }
    }
}
