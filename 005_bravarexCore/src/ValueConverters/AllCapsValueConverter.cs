/*
 * Converts a bound string to upper case using the current culture, turning null, empty or
 * whitespace-only input into an empty string.
 */
using System;
using System.Globalization;

using MvvmCross.Converters;

namespace bravarex.Core.ValueConverters
{
    public class AllCapsValueConverter : MvxValueConverter<string, string>
    {
        protected override string Convert(string value, Type targetType, object? parameter, CultureInfo culture)
        {
            return string.IsNullOrWhiteSpace(value) == true ? string.Empty : value.ToUpper();
        }
    }
}
