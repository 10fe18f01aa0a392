/*
 * Titles a pinned item from its pin title tag, falling back to MediaMetadataTitleValueConverter
 * when that tag is absent; null metadata gives "...".
 */
using MvvmCross.Converters;
using CyreTro.Os.App;
using System;
using System.Globalization;

namespace bravarex.Core.ValueConverters.MediaMetadata
{
    public class PinTitleValueConverter : MvxValueConverter<IMediaMetadata, string>
    {
        protected override string Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value);
        }

        public static string Convert(IMediaMetadata metadata, ITagManager tagManager = null)
        {
            if (metadata == null) return "...";

            var tm = tagManager ?? new TagManager();

            // The same TagManager is passed on, so the fallback does not build a second one.
            if (metadata[tm.Pins.Title] == null) return MediaMetadataTitleValueConverter.Convert(metadata, tm);

            return metadata[tm.Pins.Title].Value;
        }
    }
}
