/*
 * Turns the auto-lock setting into its localised display name. The binding override and the public
 * static Convert both use ConvertInternal, which maps each of three values to a text key with an
 * English fallback.
 */
using System;
using System.Globalization;
using MvvmCross;
using MvvmCross.Converters;
using bravarex.Core.Settings;
using CyreTro.Os.App;

namespace bravarex.Core.ValueConverters.Settings
{
    public class EAutoLockPreferenceToStringValueConverter : MvxValueConverter<EAutoLockPreference, String>
    {
        private ILocalisedTextProvider textProvider;

        public EAutoLockPreferenceToStringValueConverter(ILocalisedTextProvider textProvider) 
        {
            // A null provider is replaced by one resolved from the MvvmCross IoC container.
            this.textProvider = textProvider ?? Mvx.IoCProvider!.Resolve<ILocalisedTextProvider>();
        }

        protected override string? Convert(EAutoLockPreference value, Type targetType, object? parameter, CultureInfo culture)
        {
            return ConvertInternal(value, textProvider);
        }

        public static string? Convert(EAutoLockPreference value, ILocalisedTextProvider textProvider)
        {
            return ConvertInternal(value, textProvider);
        }

        private static string? ConvertInternal(EAutoLockPreference value, ILocalisedTextProvider textProvider)
        {
        
            // Nothing on this path resolves a provider, so a static caller must pass a non-null
            // one.
            switch (value)
            {
                case EAutoLockPreference.Always:
                    return textProvider.Text("Settings.AutoLock.Always.FriendlyName", "Always");

                case EAutoLockPreference.WhilstCharging:
                    return textProvider.Text("Settings.AutoLock.WhilstCharging.FriendlyName", "Whilst Charging");

                case EAutoLockPreference.Never:
                    return textProvider.Text("Settings.AutoLock.Never.FriendlyName", "Never");

                // Values outside Always, WhilstCharging and Never throw InvalidOperationException.
                default: throw new InvalidOperationException("Invalid given EAutoLockPreference value");
            }
        }
    }
}
