/*
 * Tells the view whether a subtitle line would come out empty by testing a subtitle converter's
 * output with string.IsNullOrEmpty. The first converter builds its answer from
 * MediaMetadataSubtitleValueConverter.Convert, and the second from
 * MediaMetadataSubtitle2ValueConverter.
 */
using System.Globalization;

using MvvmCross.Converters;

using CyreTro.Os.App;

using bravarex.Core.Support.Extensions;

namespace bravarex.Core.ValueConverters.MediaMetadata;

public class MediaMetadataSubtitleIsNullValueConverter : MvxValueConverter<IMediaMetadata, bool>
{
    #region Overrides
    protected override bool Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
    {
        // Binding always treats the item as not being a queue album header.
        return Convert(value, false);
    }
    #endregion Overrides

    public static bool Convert(IMediaMetadata mediaMetadata, bool isQueueAlbumHeader, ITagManager tagManager = null)
    {
        // Artists always report a non-empty subtitle, without computing it.
        if (mediaMetadata is IMediaDatum datum && datum.IsArtist())
        {
            return false;
        }

        return string.IsNullOrEmpty(MediaMetadataSubtitleValueConverter.Convert(mediaMetadata, isQueueAlbumHeader, false, tagManager, null));
    }
}

public class MediaMetadataSubtitle2IsNullValueConverter : MvxValueConverter<IMediaMetadata, bool>
{
    #region Overrides
    protected override bool Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
    {
        return Convert(value);
    }
    #endregion Overrides

    public static bool Convert(IMediaMetadata mediaMetadata, ITagManager tagManager = null)
    {
        // Null metadata yields empty text from the album converter, so this reports true for it.
        return string.IsNullOrEmpty(MediaMetadataSubtitle2ValueConverter.Convert(mediaMetadata, tagManager));
    }
}
