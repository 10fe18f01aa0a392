/*
 * Uses the album tag as the second subtitle line for media metadata, returning empty text when the
 * metadata or the album tag is missing.
 */
using System.Globalization;

using MvvmCross.Converters;

using CyreTro.Os.App;

namespace bravarex.Core.ValueConverters.MediaMetadata;

public class MediaMetadataSubtitle2ValueConverter : MvxValueConverter<IMediaMetadata, string>
{
    private readonly ITagManager tm;

    #region Constructors
    public MediaMetadataSubtitle2ValueConverter()
        : this(null)
    {
    }

    public MediaMetadataSubtitle2ValueConverter(ITagManager tagManager)
    {
        this.tm = tagManager ?? new TagManager();
    }
    #endregion

    #region Overrides
    protected override string Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
    {
        return Convert(value, this.tm);
    }
    #endregion Overrides

    public static string Convert(IMediaMetadata value, ITagManager tagManager = null)
    {
        if (value == null)
        {
            return string.Empty;
        }

        var tm = tagManager ?? new TagManager();

        var albumValue = value[tm.Audio.Album];
        // A present tag's Value is returned as it is, so it may still be null or empty;
        // MediaMetadataSubtitle2IsNullValueConverter checks for both.
        return albumValue != null ? albumValue.Value : string.Empty;
    }
}
