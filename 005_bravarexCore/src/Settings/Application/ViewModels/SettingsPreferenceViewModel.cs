/*
 * Wraps one enum option with its description and records whether it is the current choice. All
 * values are fixed at construction.
 */
using System;

namespace bravarex.Core.Settings.Application.ViewModels
{
    public class SettingsPreferenceViewModel<TPreferenceType> : ISettingsPreferenceViewModel<TPreferenceType> where TPreferenceType : Enum
    {
        public SettingsPreferenceViewModel(TPreferenceType preference, string description, TPreferenceType currentPreference)
        {
            // For enums, CompareTo returns 0 only for equal values, so this is an equality check.
            IsSelected = currentPreference.CompareTo(preference).Equals(0);
            PreferenceDescription = description;
            Preference = preference;
        }

        public bool IsSelected { get; private set; }
        public string PreferenceDescription { get; private set; }
        public TPreferenceType Preference { get; private set; }
    }
}
