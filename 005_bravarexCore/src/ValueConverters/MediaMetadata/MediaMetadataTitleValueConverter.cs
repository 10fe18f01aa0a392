/*
 * Picks a display title from media metadata by trying tags in a fixed order, track title, album
 * title, playlist title, artist, then container title, and returning the first one present.
 */
using MvvmCross.Converters;
using CyreTro.Os.App;
using System;
using System.Globalization;

namespace bravarex.Core.ValueConverters.MediaMetadata
{
    public class MediaMetadataTitleValueConverter : MvxValueConverter<IMediaMetadata, string>
    {
        private readonly ITagManager tm;

        public MediaMetadataTitleValueConverter()
            : this(null)
        { }

        public MediaMetadataTitleValueConverter(ITagManager tagManager)
        {
            tm = tagManager ?? new TagManager();
        }

        protected override string Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value, tm);
        }

        public static string Convert(IMediaMetadata mediaMetadata, ITagManager tagManager = null)
        {
            // When none is supplied a TagManager is created on every call, even for null metadata,
            // as this runs before the null check.
            var tm = tagManager ?? new TagManager();

            // Null metadata gives "..." while metadata with none of the tags gives an empty
            // string, so the two cases differ on screen.
            if (mediaMetadata == null) return "...";

            IMediaValue result = mediaMetadata[tm.Audio.Title] ??
                                 mediaMetadata[tm.Audio.AlbumTitle] ??
                                 mediaMetadata[tm.Playlist.Title] ??
                                 mediaMetadata[tm.Audio.Artist] ??
                                 mediaMetadata[tm.Container.Title];

            if (result != null)
            {
                // Returns Value alone, not the joined Values that the subtitle converter uses.
                return result.Value;
            }

            return string.Empty;
        }
    }
}
