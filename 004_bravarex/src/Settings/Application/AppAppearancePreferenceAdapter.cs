/*
 * Supplies the appearance-preference choice list, turning each EAppAppearancePreference value into
 * localised display text through its value converter.
 */
using bravarex.Core.Settings;
using bravarex.Core.ValueConverters.Settings;
using CyreTro.Os.App;

namespace bravarex.Settings.Application
{
    internal class AppAppearancePreferenceAdapter : PreferenceApplicationChoiceMenuAdapter<EAppAppearancePreference>
    {
        protected override string ConvertPreference(EAppAppearancePreference preference)
            => EAppAppearancePreferenceToStringValueConverter
                .Convert(preference, TextProvider);
    }
}
