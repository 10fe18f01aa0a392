/*
 * Formats the audio bitrate tag as a whole number of kilobits per second, such as "320 kbps". It
 * returns empty text when the metadata, the tag or a parsable number is missing.
 */
using System.Globalization;

using MvvmCross.Converters;

using CyreTro.Os.App;

namespace bravarex.Core.ValueConverters.MediaMetadata;

public class MediaMetadataBitrateValueConverter
    : MvxValueConverter<IMediaMetadata, string>
{
    private readonly ITagManager tm;

    #region Constructors
    public MediaMetadataBitrateValueConverter()
        : this(null)
    {
    }

    public MediaMetadataBitrateValueConverter(ITagManager tagManager)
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

    public static string Convert(IMediaMetadata mediaMetadata, ITagManager tagManager = null)
    {
        if (mediaMetadata == null) return string.Empty;

        var tm = tagManager ?? new TagManager();

        var bitrateValue = mediaMetadata[tm.Audio.Bitrate];
        if (bitrateValue?.Value != null)
        {
            uint bitrate = 0;
            // Only unsigned integer strings parse, so values such as "320000.5" or "-1" give empty
            // text.
            if (uint.TryParse(bitrateValue.Value, out bitrate))
            {
                // The value is divided by 1000 as a float and then rounded, so 320000 becomes 320
                // and 1411200 becomes 1411. Math.Round rounds halves to even, so 500 gives 0.
                int bitrateKb = (int) Math.Round(bitrate / 1000f);
                return string.Format("{0} kbps", bitrateKb);
            }
        }
        return string.Empty;
    }
}
