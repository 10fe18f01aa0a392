/*
 * Choice-list adapter for the default play mode. Each option's label is its enum value converted
 * to display text with the adapter's TextProvider.
 */
using bravarex.Core.Settings;
using bravarex.Core.ValueConverters.Settings;

namespace bravarex.Settings.Application
{
    class DefaultPlayModePreferenceAdapter :
        PreferenceApplicationChoiceMenuAdapter<EDefaultPlayModePreference>
    {
        protected override string ConvertPreference(EDefaultPlayModePreference preference) =>
            EDefaultPlayPreferenceToStringValueConverter.Convert(preference, this.TextProvider);
    }
}
