/*
 * Shows a preset's index one-based for display, so index 0 becomes "1"; a null preset gives an
 * empty string.
 */
using MvvmCross.Converters;
using CyreTro.Os.App;
using System;
using System.Globalization;

namespace bravarex.Core.ValueConverters
{
    public class MediaPresetIndexValueConverter : MvxValueConverter<IMediaPreset, string>
    {
        protected override string Convert(IMediaPreset value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value);
        }

        public static string Convert(IMediaPreset value)
        {
            if (value == null) return string.Empty;

            return (value.Index + 1).ToString();
        }
    }
}
