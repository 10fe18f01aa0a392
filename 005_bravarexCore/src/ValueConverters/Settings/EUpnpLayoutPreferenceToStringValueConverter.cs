/*
 * Turns the adaptive layout setting into its localised display name. The binding override and the
 * public static Convert both use ConvertInternal, which maps each of two values to a text key with
 * an English fallback.
 */
using System;
using System.Globalization;
using CyreTro.Os.App;
using MvvmCross.Converters;
using MvvmCross;
using bravarex.Core.Settings;

namespace bravarex.Core.ValueConverters.Settings
{
    public class EUpnpLayoutPreferenceToStringValueConverter : MvxValueConverter<EAdaptiveLayoutPreference, string>
    {       
        private ILocalisedTextProvider textProvider;

        public EUpnpLayoutPreferenceToStringValueConverter(ILocalisedTextProvider textProvider) 
        {
            // A null provider is replaced by one resolved from the MvvmCross IoC container.
            this.textProvider = textProvider ?? Mvx.IoCProvider!.Resolve<ILocalisedTextProvider>();
        }

        protected override string? Convert(EAdaptiveLayoutPreference value, Type targetType, object? parameter, CultureInfo culture)
        {
            return ConvertInternal(value, textProvider);
        }
        
        public static string? Convert(EAdaptiveLayoutPreference value, ILocalisedTextProvider textProvider)
        {
            return ConvertInternal(value, textProvider);
        }

        private static string? ConvertInternal(EAdaptiveLayoutPreference value, ILocalisedTextProvider textProvider)
        {
            // Nothing on this path resolves a provider, so a static caller must pass a non-null
            // one.
            switch (value)
            {
                case EAdaptiveLayoutPreference.Manual:
                    return textProvider.Text("Settings.UpnpViewLayoutPreference.Manual.FriendlyName", "Manual");

                case EAdaptiveLayoutPreference.Automatic:
                    return textProvider.Text("Settings.UpnpViewLayoutPreference.Automatic.FriendlyName", "Automatic");

                // Values other than Manual and Automatic throw InvalidOperationException.
                default: throw new InvalidOperationException("Invalid given EAdaptiveLayoutPreference value");
            }
        }
    }
}
