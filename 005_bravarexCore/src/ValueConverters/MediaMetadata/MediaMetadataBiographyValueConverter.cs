/*
 * Picks artist biography text from media metadata, reading either the summary tag or the full
 * content tag depending on IsSummary.
 */
using System.Globalization;

using MvvmCross.Converters;

using CyreTro.Os.App;

namespace bravarex.Core.ValueConverters.MediaMetadata;

public class MediaMetadataBiographyValueConverter
    : MvxValueConverter<IMediaMetadata, string>
{
    private readonly ITagManager tm;

    #region Constructors
    public MediaMetadataBiographyValueConverter()
        : this(null)
    {
    }

    public MediaMetadataBiographyValueConverter(ITagManager tagManager)
    {
        this.tm = tagManager ?? new TagManager();
    }
    #endregion
    
    /// <summary>
    /// Set this before binding to choose the short summary over the full biography content.
    /// </summary>
    public bool IsSummary { get; set; }

    #region Overrides
    protected override string Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
    {
        return Convert(value, this.IsSummary);
    }
    #endregion Overrides

    public static string Convert(IMediaMetadata mediaMetadata, bool isSummary, ITagManager tagManager = null)
    {
        // Null metadata shows "..." while a missing biography tag shows an empty string, so the
        // two cases look different in the view.
        if (mediaMetadata == null) return "...";

        var tm = tagManager ?? new TagManager();

        var biographyValue = isSummary
            ? mediaMetadata[tm.Audio.ArtistBiographySummary] 
            : mediaMetadata[tm.Audio.ArtistBiographyContent]; 
        return biographyValue != null
                   ? biographyValue.Value
                   : string.Empty;
    }
}
