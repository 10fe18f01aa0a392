/*
 * Shows the binding parameter's text when the bound flag is false, and an empty string when it is
 * true.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace bravarex.Core.ValueConverters
{
    public class FalseStringValueConverter : MvxValueConverter<bool, string>
    {
        protected override string Convert(bool value, Type targetType, object? parameter, CultureInfo culture)
        {
            return value == false ? parameter.ToString() ?? string.Empty : string.Empty;
        }
    }
}
