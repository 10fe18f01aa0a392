/*
 * Turns the default play mode setting into its localised display name. The binding override and
 * the public static Convert both use ConvertInternal, which maps each of two values to a text key
 * with an English fallback.
 */
using System;
using System.Globalization;
using CyreTro.Os.App; 
using MvvmCross;
using MvvmCross.Converters;
using bravarex.Core.Settings;

namespace bravarex.Core.ValueConverters.Settings
{
    public class EDefaultPlayPreferenceToStringValueConverter : MvxValueConverter<EDefaultPlayModePreference, string>
    {       
        private ILocalisedTextProvider textProvider;

        public EDefaultPlayPreferenceToStringValueConverter(ILocalisedTextProvider textProvider) 
        {
            // A null provider is replaced by one resolved from the MvvmCross IoC container.
            this.textProvider = textProvider ?? Mvx.IoCProvider!.Resolve<ILocalisedTextProvider>();
        }
        
        protected override string? Convert(EDefaultPlayModePreference value, Type targetType, object? parameter, CultureInfo culture)
        {
            return ConvertInternal(value, textProvider);
        }

        public static string? Convert(EDefaultPlayModePreference value, ILocalisedTextProvider textProvider)
        {
            return ConvertInternal(value, textProvider);
        }

        private static string? ConvertInternal(EDefaultPlayModePreference value, ILocalisedTextProvider textProvider)
        {
            // Nothing on this path resolves a provider, so a static caller must pass a non-null
            // one.
            switch (value)
            {
                case EDefaultPlayModePreference.PlayNow:
                    return textProvider.Text("Settings.DefaultPlayMode.PlayNow.FriendlyName", "Play Now");

                case EDefaultPlayModePreference.PlayFromHere:
                    return textProvider.Text("Settings.DefaultPlayMode.PlayFromHere.FriendlyName", "Play From Here");

                // Values other than PlayNow and PlayFromHere throw InvalidOperationException.
                default:
                    throw new InvalidOperationException("Invalid given EDefaultPlayModePreference value");
            }
        }
    }
}
