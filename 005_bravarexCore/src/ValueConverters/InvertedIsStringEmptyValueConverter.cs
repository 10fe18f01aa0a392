using System;
using System.Globalization;
using MvvmCross.Converters;

namespace bravarex.Core.ValueConverters
{
    /// <summary>
    /// Predicate converter to decide whether a given string is NOT empty.
    /// </summary>
    public class InvertedIsStringEmptyValueConverter : MvxValueConverter<string, bool>
    {
        protected override bool Convert(string? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // The exact opposite of IsStringEmptyValueConverter, so null and "" give false and
            // anything else, including whitespace, gives true.
            return !(bool)converterInternal.Convert(value, targetType, parameter, culture);
        }

        private readonly IsStringEmptyValueConverter converterInternal = new IsStringEmptyValueConverter();
    }
}
