/*
 * Shows a preset's index as text, minus an optional integer offset taken from the binding
 * parameter. Index 5 with parameter 1 gives "4", and a non-int parameter counts as 0.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using CyreTro.Os.App;

namespace bravarex.Core.ValueConverters.Pins
{
    public class PinIndexValueConverter : MvxValueConverter<IMediaPreset, string>
    {
        protected override string? Convert(IMediaPreset preset, Type targetType, object? parameter, CultureInfo culture)
        {
            int offset = 0;
            if (parameter is int)
            {
                offset = (int)parameter;
            }
            return (preset.Index - offset).ToString();
        }
    }
}
