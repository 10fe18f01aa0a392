using System;
using System.Globalization;
using MvvmCross.Converters;

namespace bravarex.Core.ValueConverters
{
    /// <summary>
    /// Predicate converter to decide whether a given string is empty.
    /// </summary>
    public class IsStringEmptyValueConverter : MvxValueConverter<string, bool>
    {
        protected override bool Convert(string? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // A null string counts as empty; a whitespace-only string does not.
            return string.IsNullOrEmpty(value);
        }
    }
}
