/*
 * Shows the track number tag of a media item as text, returning "?" for missing metadata and an
 * empty string when the tag is absent.
 */
using MvvmCross.Converters;
using CyreTro.Os.App;
using System;
using System.Globalization;

namespace bravarex.Core.ValueConverters.MediaMetadata
{
    public class MediaMetadataTrackNumberValueConverter : MvxValueConverter<IMediaMetadata, string>
    {
        private readonly ITagManager tm;

        public MediaMetadataTrackNumberValueConverter()
            : this(null)
        { 
        }

        public MediaMetadataTrackNumberValueConverter(ITagManager tagManager)
        {
            this.tm = tagManager ?? new TagManager();
        }

        protected override string Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value, tm);
        }

        public static string Convert(IMediaMetadata value, ITagManager tagManager = null)
        {
            // Null is checked before any TagManager is created, so no manager is built for missing
            // metadata.
            if (value == null) return "?";

            ITagManager tm = tagManager ?? new TagManager();

            IMediaValue trackNumber = value[tm.Audio.Track];

            if (trackNumber != null)
            {
                // The tag's text is returned as stored, without parsing or formatting.
                return trackNumber.Value;
            }

            return string.Empty;
        }
    }
}
