/*
 * Maps an external input URI to a pin image resource key by matching the input's system name
 * against a fixed, ordered list of case-insensitive prefixes. The static Convert holds the logic,
 * so other converters can call it directly.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using CyreTro.Os.App;

namespace bravarex.Core.ValueConverters.Pins
{
    public class PinnedInputImageValueConverter : MvxValueConverter<String, String>
    {
        protected override string? Convert(string value, Type targetType, object? parameter, CultureInfo culture)
        {
            return Convert(value);
        }

        public static string? Convert(String value)
        {
            // Used when no prefix matches, so every result is a "res:pins.external..." key.
            String key = "pins.external.default";
            var systemName = ExternalInputUri.InputSystemName(value);
            // The first matching prefix wins. "Balanced XLR" gives
            // "res:pins.external.analogueBalanced", and "USB" falls back to
            // "res:pins.external.default".
            if (systemName.StartsWith("toslink", StringComparison.OrdinalIgnoreCase))
            {
                key = "pins.external.toslink";
            }
            else if (systemName.StartsWith("spdif", StringComparison.OrdinalIgnoreCase))
            {
                key = "pins.external.spdif";
            }
            else if (systemName.StartsWith("hdmi", StringComparison.OrdinalIgnoreCase))
            {
                key = "pins.external.hdmi";
            }
            else if (systemName.StartsWith("front aux", StringComparison.OrdinalIgnoreCase))
            {
                key = "pins.external.3.5mm";
            }
            else if (systemName.StartsWith("phono", StringComparison.OrdinalIgnoreCase))
            {
                key = "pins.external.rca";
            }
            else if (systemName.StartsWith("balanced", StringComparison.OrdinalIgnoreCase))
            {
                key = "pins.external.analogueBalanced";
            }
            else if (systemName.StartsWith("exakt", StringComparison.OrdinalIgnoreCase))
            {
                key = "pins.external.exakt";
            }

            return "res:" + key;
        }
    }
}
