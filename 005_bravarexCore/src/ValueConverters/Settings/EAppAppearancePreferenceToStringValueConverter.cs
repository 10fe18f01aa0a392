/*
 * Turns the app appearance setting into its localised display name. The binding override and the
 * public static Convert both route through ConvertInternal. ConvertInternal looks up a text key
 * for each value and supplies an English fallback.
 */
using System;
using System.Globalization;
using MvvmCross;
using MvvmCross.Converters;
using bravarex.Core.Settings;
using CyreTro.Os.App;

namespace bravarex.Core.ValueConverters.Settings
{
    public class EAppAppearancePreferenceToStringValueConverter : MvxValueConverter<EAppAppearancePreference, String>
    {
        private readonly ILocalisedTextProvider textProvider;

        public EAppAppearancePreferenceToStringValueConverter(ILocalisedTextProvider textProvider) 
        {
            // A null provider is replaced by one resolved from the MvvmCross IoC container.
            this.textProvider = textProvider ?? Mvx.IoCProvider!.Resolve<ILocalisedTextProvider>();
        }

        protected override string? Convert(EAppAppearancePreference value, Type targetType, object? parameter, CultureInfo culture)
        {
            return ConvertInternal(value, textProvider);
        }

        public static string? Convert(EAppAppearancePreference value, ILocalisedTextProvider textProvider)
        {
            return ConvertInternal(value, textProvider);
        }
        
        private static string? ConvertInternal(EAppAppearancePreference value, ILocalisedTextProvider textProvider)
        {
            // The static entry may also be called with a null provider, so the IoC fallback is
            // applied again here.
            var provider = textProvider ?? Mvx.IoCProvider!.Resolve<ILocalisedTextProvider>();
            
            switch (value)
            {
                case EAppAppearancePreference.Light:
                    return provider.Text("Settings.AppAppearance.Light.Title", "Light");

                case EAppAppearancePreference.Dark:
                    return provider.Text("Settings.AppAppearance.Dark.Title", "Dark");

                case EAppAppearancePreference.Automatic:
                    return provider.Text("Settings.AppAppearance.Automatic.Title", "Automatic");

                // Any value outside the three named members, such as a cast integer, throws
                // InvalidOperationException instead of returning a label.
                default: 
                    throw new InvalidOperationException($"Invalid given {typeof(EAppAppearancePreference)} value");
            }
        }
    }
}
