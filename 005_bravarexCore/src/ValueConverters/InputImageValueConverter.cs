/*
 * Maps an external input URI to a "res:" image key. It reads the input's system name and matches
 * it against a fixed list of prefixes. The binding override forwards to the static Convert, so
 * other code can use the mapping without a binding.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using CyreTro.Os.App;

namespace bravarex.Core.ValueConverters
{
    /// <summary>
    /// Value converter that takes a given uri and converts it to a res image which can be
    /// handled by the client.
    /// </summary>
    public class InputImageValueConverter : MvxValueConverter<string, string>
    {
        protected override string? Convert(string value, Type targetType, object? parameter, CultureInfo culture)
        {
            return Convert(value);
        }

        public static string? Convert(string value)
        {
            // This is the fallback key when no prefix matches, so the result always carries the
            // "res:" prefix.
            string key = "Input.Default";
            var systemName = ExternalInputUri.InputSystemName(value);
            // Checks run in this order, ignore case, and the first matching prefix wins. A system
            // name "HDMI ARC" gives "res:Input.Hdmi", while "Optical" falls through to
            // "res:Input.Default".
            if (systemName.StartsWith("toslink", StringComparison.OrdinalIgnoreCase))
            {
                key = "Input.Toslink";
            }
            else if (systemName.StartsWith("spdif", StringComparison.OrdinalIgnoreCase))
            {
                key = "Input.Spdif";
            }
            else if (systemName.StartsWith("hdmi", StringComparison.OrdinalIgnoreCase))
            {
                key = "Input.Hdmi";
            }
            else if (systemName.StartsWith("front aux", StringComparison.OrdinalIgnoreCase))
            {
                key = "Input.35mm";
            }
            else if (systemName.StartsWith("phono", StringComparison.OrdinalIgnoreCase))
            {
                key = "Input.Rca";
            }
            else if (systemName.StartsWith("balanced", StringComparison.OrdinalIgnoreCase))
            {
                key = "Input.Balanced";
            }
            else if (systemName.StartsWith("exakt", StringComparison.OrdinalIgnoreCase))
            {
                key = "Input.Exakt";
            }
            
            return "res:" + key ?? "";
        }
    }
}
