/*
 * Reports whether a pin's media preset has shuffle turned on, and provides an inverted form that
 * negates the same result.
 */
using MvvmCross.Converters;
using System;
using System.Globalization;
using bravarex.Core.Pins;
using CyreTro.Os.App;

namespace bravarex.Core.ValueConverters.Pins
{
    public class PinShuffleIndicatorValueConverter : MvxValueConverter<IPin, bool>
    {
        /// <summary>
        /// One tag manager is shared by all instances and is used only to look up the shuffle tag.
        /// </summary>
        static readonly ITagManager tagManager = new TagManager();
        protected override bool Convert(IPin value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (!value.IsAssigned)
            {
                return false;
            }

            IMediaPreset preset = value.MediaPreset;
            // Unassigned pins and presets without a shuffle tag count as off. Otherwise the tag
            // text goes to bool.Parse, which accepts "true" or "false" in any case and throws on
            // anything else.
            if (preset[tagManager.Pins.Shuffle] == null)
            {
                return false;
            }

            return bool.Parse(preset[tagManager.Pins.Shuffle].Value);
        }
    }

    public class InvertedPinShuffleIndicatorValueConverter : MvxValueConverter<IPin, bool>
    {
        static readonly PinShuffleIndicatorValueConverter converter = new PinShuffleIndicatorValueConverter();
        protected override bool Convert(IPin value, Type targetType, object? parameter, CultureInfo culture)
        {
            return !(bool) converter.Convert(value, targetType, parameter, culture);
        }
    }
}
