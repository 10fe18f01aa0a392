/*
 * Reports whether media metadata carries a value for the audio published tag, as a boolean for
 * binding.
 */
using System;
using System.Globalization;

using MvvmCross.Converters;

using CyreTro.Os.App;

namespace bravarex.Core.ValueConverters.MediaMetadata;

public class MediaMetadataHasPublishedConverter
    : MvxValueConverter<IMediaMetadata, bool>
{
    private readonly ITagManager tm;

    #region Constructors
    public MediaMetadataHasPublishedConverter()
        : this(null)
    {
    }

    public MediaMetadataHasPublishedConverter(ITagManager tagManager)
    {
        this.tm = tagManager ?? new TagManager();
    }
    #endregion

    #region Overrides
    protected override bool Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
    {
        return Convert(value, this.tm);
    }
    #endregion Overrides

    public static bool Convert(IMediaMetadata metadata, ITagManager tagManager = null)
    {
        var tm = tagManager ?? new TagManager();

        // The null-conditional chain turns null metadata, a missing tag and a tag with a null
        // value all into false. An empty string value still counts as present.
        var publishedValue = metadata?[tm.Audio.Published]?.Value;
        return publishedValue != null;
    }
}
