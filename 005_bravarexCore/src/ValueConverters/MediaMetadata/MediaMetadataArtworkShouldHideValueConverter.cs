/*
 * Decides whether artwork should be hidden for a media item: true only when the item is an
 * IMediaDatum that IsCloudPlaylist reports as a cloud playlist.
 */
using MvvmCross.Converters;

using System;
using System.Globalization;

using bravarex.Core.Support.Extensions;

using CyreTro.Os.App;

namespace bravarex.Core.ValueConverters.MediaMetadata;

public class MediaMetadataArtworkShouldHideValueConverter : MvxValueConverter<IMediaMetadata, bool>
{
    #region Overrides
    protected override bool Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
    {
        return Convert(value);
    }
    #endregion Overrides

    public static bool Convert(IMediaMetadata mediaMetadata)
    {
        if (mediaMetadata is IMediaDatum datum)
        {
            return datum.IsCloudPlaylist();
        }
        // Null input and metadata that is not an IMediaDatum both fall through to false, so the
        // artwork stays visible.
        return false;
    }
}
