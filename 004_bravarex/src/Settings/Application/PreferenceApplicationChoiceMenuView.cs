/*
 * Generic preference chooser: whenever the view model's Preferences change, the adapter gets the
 * new list together with the command that applies a tapped preference.
 */
using bravarex.Core.Settings.Application.ViewModels;
using System;
using System.Collections.Generic;

namespace bravarex.Settings.Application
{
    internal abstract class PreferenceApplicationChoiceMenuView<TViewModel, TItem> : ApplicationChoiceMenuView<TViewModel, ISettingsPreferenceViewModel<TItem>> where TViewModel : ISettingsPreferencesViewModel<TItem> where TItem : Enum
    {
        protected override void RegisterPropertyChangeHandlers(IDictionary<string, Action> propertyChangeHandlers)
        {
            propertyChangeHandlers.Add(nameof(ViewModel.Preferences), UpdateAdapter);
        }

        private void UpdateAdapter()
        {
            // The adapter is null until OnCreateView creates it, and the update is then skipped.
            if (Adapter is not null)
            {
                Adapter.Collection = ViewModel.Preferences;
                Adapter.OnItemClickCommand = ViewModel.CommandSetNewPreference;
            }
        }
    }
}
