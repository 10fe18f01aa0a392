using System;
using System.Globalization;
using MvvmCross.Converters;

namespace bravarex.Core.ValueConverters
{
    /// <summary>
    /// Value converter that takes a given title string and converts it to a res image which can be
    /// handled by the client.
    /// </summary>
    public class InputTitleToImageValueConverter : MvxValueConverter<string, string>
    {
        protected override string? Convert(string value, Type targetType, object? parameter, CultureInfo culture)
        {
            return ConvertInternal(value);
        }

        /// <summary>
        /// defaultIfNotFound is not passed on, so this method always behaves as though it were
        /// true.
        /// </summary>
        public static string? ConvertUnboxed(string value, bool defaultIfNotFound = true)
        {
            return ConvertInternal(value);
        }

        /// <summary>
        /// Maps an input title to a "res:" image key by case-insensitive prefix, and the first
        /// match wins. A null or empty title returns "Input.Default" with the same "res:" prefix that
        /// every other path adds.
        /// </summary>
        private static string? ConvertInternal(string value, bool defaultIfNotFound = true)
        {
            string key = "Input.Default";
            if (String.IsNullOrEmpty(value) && defaultIfNotFound)
            {
                return "res:" + key;
            }

            if (value.StartsWith("toslink", StringComparison.OrdinalIgnoreCase))
            {
                key = "Input.Toslink";
            }
            else if (value.StartsWith("spdif", StringComparison.OrdinalIgnoreCase))
            {
                key = "Input.Spdif";
            }
            else if (value.StartsWith("hdmi", StringComparison.OrdinalIgnoreCase))
            {
                key = "Input.Hdmi";
            }
            else if (value.StartsWith("front aux", StringComparison.OrdinalIgnoreCase))
            {
                key = "Input.35mm";
            }
            else if (value.StartsWith("phono", StringComparison.OrdinalIgnoreCase))
            {
                key = "Input.Rca";
            }
            else if (value.StartsWith("balanced", StringComparison.OrdinalIgnoreCase))
            {
                key = "Input.Balanced";
            }
            else if (value.StartsWith("exakt", StringComparison.OrdinalIgnoreCase))
            {
                key = "Input.Exakt";
            }

            // When defaultIfNotFound is false, the result is empty even when a prefix matched.
            if (!defaultIfNotFound)
            {
                return string.Empty;
            }

            return "res:" + key ?? "";
        }
    }
}
