/*
 * Reads the playlist artwork-thumbnail tag from a media item and returns every value of that tag
 * as a list for binding. The binding path uses the tag manager fixed at construction, and the
 * static path falls back to a fresh TagManager.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using MvvmCross.Converters;

using CyreTro.Os.App;

namespace bravarex.Core.ValueConverters.MediaMetadata;

public class MediaMetadataArtworkThumbnailsValueConverter
    : MvxValueConverter<IMediaMetadata, IReadOnlyList<string>>
{
    private readonly ITagManager tm;

    #region Constructors
    public MediaMetadataArtworkThumbnailsValueConverter()
        : this(null)
    {
    }

    public MediaMetadataArtworkThumbnailsValueConverter(ITagManager tagManager)
    {
        this.tm = tagManager ?? new TagManager();
    }
    #endregion

    #region Overrides
    protected override IReadOnlyList<string> Convert(IMediaMetadata value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        return Convert(value, this.tm);
    }
    #endregion Overrides

    public static IReadOnlyList<string> Convert(IMediaMetadata metadata, ITagManager tagManager = null)
    {
        var tm = tagManager ?? new TagManager();
        if (metadata == null)
        {
            // Null metadata yields null, unlike the empty list returned when the tag is missing,
            // so callers must tell the two cases apart.
            return null;
        }
        // The indexer result and its Values may each be null, and either one leaves thumbnails
        // null.
        IReadOnlyList<string> thumbnails = metadata[tm.Playlist.ArtworkThumbnails]?.Values?.ToList();
        // A missing tag becomes an empty array rather than null.
        return thumbnails ?? Array.Empty<string>();
    }
}
