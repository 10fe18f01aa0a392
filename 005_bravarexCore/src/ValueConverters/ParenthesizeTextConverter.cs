/*
 * Wraps non-blank text in parentheses, so "Live" becomes "(Live)". Null or whitespace-only text
 * becomes an empty string.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace bravarex.Core.ValueConverters
{
    public class ParenthesizeTextConverter : MvxValueConverter<string, string>
    {
        protected override string? Convert(string value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }

            return "(" + value + ")";
        }
    }
}
