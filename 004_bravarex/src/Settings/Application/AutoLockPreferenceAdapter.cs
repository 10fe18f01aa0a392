/*
 * Choice-list adapter for auto-lock preferences. Each option's label is its enum value converted
 * to text with the adapter's TextProvider.
 */
using System;
using bravarex.Core.Settings;
using bravarex.Core.ValueConverters.Settings;

namespace bravarex.Settings.Application
{
    class AutoLockPreferenceAdapter : PreferenceApplicationChoiceMenuAdapter<EAutoLockPreference>
    {
        protected override string ConvertPreference(EAutoLockPreference preference) =>
            EAutoLockPreferenceToStringValueConverter.Convert(preference, this.TextProvider);
    }
}
