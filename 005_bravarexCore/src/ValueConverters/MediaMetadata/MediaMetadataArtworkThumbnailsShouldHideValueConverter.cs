/*
 * Decides whether artwork thumbnails should be hidden, reversing the artwork rule for datum items,
 * so thumbnails show only for cloud playlists.
 */
using System;
using System.Globalization;

using MvvmCross.Converters;

using CyreTro.Os.App;

using bravarex.Core.Support.Extensions;

namespace bravarex.Core.ValueConverters.MediaMetadata;

public class MediaMetadataArtworkThumbnailsShouldHideValueConverter: MvxValueConverter<IMediaMetadata, bool>
{
    #region Overrides
    protected override bool Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
    {
        return Convert(value);
    }
    #endregion Overrides

    public static bool Convert(IMediaMetadata metadata)
    {
        if (metadata == null) {
            // With no metadata there is nothing to show, so the thumbnails hide.
            return true;
        }
        if (metadata is IMediaDatum datum)
        {
            return !datum.IsCloudPlaylist();
        }
        // Metadata that is not an IMediaDatum keeps the thumbnails visible.
        return false;
    }
}
