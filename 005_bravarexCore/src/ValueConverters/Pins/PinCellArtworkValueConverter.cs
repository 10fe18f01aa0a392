/*
 * Picks the artwork for a pin cell. Unassigned pins get a placeholder key. Otherwise the artwork
 * URI comes from the pin's media preset, and external-input URIs are replaced by a pinned-input
 * image key.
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
    public class PinCellArtworkValueConverter : MvxValueConverter<IPin, String>
    {
        private readonly ITagManager tagManager;

        public PinCellArtworkValueConverter() : this(null)
        {
        }

        public PinCellArtworkValueConverter(ITagManager? tagManager)
        {
            // With no injected tag manager, a new TagManager is created once here and reused by
            // every binding conversion.
            this.tagManager = tagManager ?? new TagManager();
        }

        protected override string? Convert(IPin value, Type targetType, object? parameter, CultureInfo culture)
        {
            return Convert(value, tagManager);
        }

        public static string? Convert(IPin pin, ITagManager? tm = null)
        {
            if (!pin.IsAssigned)
            {
                return "res:pins.pinAvailable";
            }

            ITagManager tagManager = tm ?? new TagManager();
            // The preset's artwork goes through the shared metadata artwork converter at default
            // quality.
            String? artworkUri = MediaMetadataArtworkValueConverter.Convert(pin.MediaPreset, EDesiredArtworkQuality.Default, false, tagManager);

            // An external input URI is mapped through PinnedInputImageValueConverter to a
            // "res:pins.external..." key. Any other result is returned as it came back.
            if (ExternalInputUri.IsExternalInputUri(artworkUri))
            {
                return PinnedInputImageValueConverter.Convert(artworkUri);
            }

            return artworkUri;
        }
    }
}
