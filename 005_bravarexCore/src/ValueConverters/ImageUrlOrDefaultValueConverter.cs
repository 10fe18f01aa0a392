/*
 * Passes an image URL through unchanged. When the URL is null, empty or whitespace, the binding
 * parameter is used instead if it is a string, otherwise null.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace bravarex.Core.ValueConverters
{
    public class ImageUrlOrDefaultValueConverter : MvxValueConverter<string, string>
    {
        protected override string Convert(string value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return parameter as string;
            }
            
            return value;
        }
    }
}
