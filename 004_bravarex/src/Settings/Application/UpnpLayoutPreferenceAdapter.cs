/*
 * Choice-list adapter for EAdaptiveLayoutPreference values. Each label comes from
 * EUpnpLayoutPreferenceToStringValueConverter with the adapter's TextProvider.
 */
using bravarex.Core.Settings;
using bravarex.Core.ValueConverters.Settings;

namespace bravarex.Settings.Application
{
    class UPnPLayoutPreferenceAdapter :
        PreferenceApplicationChoiceMenuAdapter<EAdaptiveLayoutPreference>
    {
        protected override string ConvertPreference(EAdaptiveLayoutPreference preference) =>
            EUpnpLayoutPreferenceToStringValueConverter.Convert(
                preference, this.TextProvider);
    }
}
