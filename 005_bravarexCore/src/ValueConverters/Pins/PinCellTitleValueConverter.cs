/*
 * Produces the title text for a pin cell. Unassigned pins get a localised "Available" label;
 * otherwise the title of the pin's media preset comes from MediaMetadataTitleValueConverter.
 */
using System;
using System.Globalization;
using MvvmCross;
using MvvmCross.Converters;
using bravarex.Core.ValueConverters.MediaMetadata;
using bravarex.Core.Pins;
using CyreTro.Os.App;

namespace bravarex.Core.ValueConverters.Pins
{
    public class PinCellTitleValueConverter : MvxValueConverter<IPin, String>
    {
        private readonly ITagManager tagManager;
        private readonly ILocalisedTextProvider textProvider;

        public PinCellTitleValueConverter() : this(null, null)
        {
        }

        /// <summary>
        /// Missing dependencies are filled in with a new TagManager and a text provider resolved
        /// from the MvvmCross IoC container. The container must already have a provider registered,
        /// or Resolve throws.
        /// </summary>
        public PinCellTitleValueConverter(ITagManager? tagManager, ILocalisedTextProvider? textProvider)
        {
            this.tagManager = tagManager ?? new TagManager();
            this.textProvider = textProvider ?? Mvx.IoCProvider!.Resolve<ILocalisedTextProvider>();
        }

        protected override string? Convert(IPin value, Type targetType, object? parameter, CultureInfo culture)
        {
            return Convert(value, textProvider, tagManager);
        }

        public static string? Convert(IPin pin, ILocalisedTextProvider? textProvider, ITagManager? tagManager)
        {
            ITagManager tm = tagManager ?? new TagManager();
            // The static path repeats the same fallbacks, so callers outside a binding may pass
            // null for either dependency. Both fallbacks are created before the unassigned check,
            // even when only the label is needed.
            var manager = textProvider ?? Mvx.IoCProvider!.Resolve<ILocalisedTextProvider>();

            if (!pin.IsAssigned)
            {
                return manager.Text("Pin.Empty", "Available");
            }

            return MediaMetadataTitleValueConverter.Convert(pin.MediaPreset, tm);
        }
    }
}
