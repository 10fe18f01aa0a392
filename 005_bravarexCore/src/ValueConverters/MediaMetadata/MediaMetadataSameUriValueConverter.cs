/*
 * Compares the audio URI tags of two media items, the bound value and the converter parameter, to
 * tell whether both have the same URI. The inverted converter negates that result.
 */
using System;
using System.Globalization;

using MvvmCross.Converters;

using CyreTro.Os.App;

namespace bravarex.Core.ValueConverters.MediaMetadata;

public class MediaMetadataSameUriValueConverter
    : MvxValueConverter<IMediaMetadata, bool>
{
    private readonly ITagManager tm;

    #region Constructors
    public MediaMetadataSameUriValueConverter()
        : this(null)
    {
    }

    public MediaMetadataSameUriValueConverter(ITagManager tagManager)
    {
        this.tm = tagManager ?? new TagManager();
    }
    #endregion

    #region Overrides
    protected override bool Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
    {
        // The parameter is cast directly, so it has to be an IMediaMetadata or null; it is the
        // second item compared.
        return Convert(value, (IMediaMetadata)parameter, this.tm);
    }
    #endregion Overrides

    public static bool Convert(IMediaMetadata md1, IMediaMetadata md2, ITagManager tagManager = null)
    {
        // A null item never matches anything.
        if (md1 == null || md2 == null) return false;
        var tm = tagManager ?? new TagManager();
        string uri1 = md1[tm.Audio.Uri]?.Value;
        string uri2 = md2[tm.Audio.Uri]?.Value;
        // Two items that both lack a URI count as different, not as equal.
        if (uri1 == null || uri2 == null) return false;
        // This is an ordinal, case-sensitive string comparison.
        return uri1 == uri2;
    } 
}

public class InvertedMediaMetadataSameUriValueConverter
    : MvxValueConverter<IMediaMetadata, bool>
{
    #region Overrides
    protected override bool Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
    {
        return Convert(value, (IMediaMetadata)parameter);
    }
    #endregion Overrides

    public static bool Convert(IMediaMetadata md1, IMediaMetadata md2, ITagManager tagManager = null)
    {
        // Every missing-data case above returns false, so here null or URI-less items count as
        // different and give true.
        return !MediaMetadataSameUriValueConverter.Convert(md1, md2, tagManager);
    }
}
