/*
 * Shows a volume controller view model's ControllerText, or an empty string when no view model is
 * bound.
 */
using MvvmCross.Converters;
using System;
using System.Globalization;
using bravarex.Core.Common.Volume;

namespace bravarex.Core.ValueConverters
{
    public class VolumeControllerNameValueConverter : MvxValueConverter<IVolumeControllerViewModel, string>
    {
        protected override string Convert(IVolumeControllerViewModel? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (null == value)
            {
                return string.Empty;
            }

            return value.ControllerText;
        }
    }
}
