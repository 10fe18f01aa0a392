/*
 * Grades the audio quality of media metadata into an EQuality value from its sample rate, bit
 * depth, weight and codec tags, and builds three helpers on that grade.
 * MediaMetadataQualityValueConverter.Convert does the grading. The visibility converter shows an
 * indicator for High or Medium, the inverted one negates that result, and the text converter
 * labels the grade. Each path hands its tag manager, or null for a fresh TagManager, to the same
 * grading method.
 */
using System.Globalization;

using MvvmCross.Converters;

using CyreTro.Os.App;

using bravarex.Core.Support.Extensions;

namespace bravarex.Core.ValueConverters.MediaMetadata;

public class MediaMetadataQualityValueConverter
    : MvxValueConverter<IMediaMetadata, EQuality>
{
    private readonly ITagManager tm;

    #region Constructors
    public MediaMetadataQualityValueConverter()
        : this(null)
    {
    }

    public MediaMetadataQualityValueConverter(ITagManager tagManager)
    {
        this.tm = tagManager ?? new TagManager();
    }
    #endregion

    #region Overrides
    protected override EQuality Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
    {
        return Convert(value, this.tm);
    }
    #endregion Overrides

    /// <summary>
    /// Only lossless audio gets a real grade: anything not found to be lossless is Low, and
    /// lossless audio with an unlisted sample rate or bit depth is Unknown.
    /// </summary>
    public static EQuality Convert(IMediaMetadata mediaMetadata, ITagManager tagManager)
    {
        var tm = tagManager ?? new TagManager();

        if (mediaMetadata == null)
        {
            return EQuality.Unknown;
        }

        uint sampleRate = 0;

        string samplerateValue = string.Empty;
        if (mediaMetadata[tm.Audio.Samplerate] != null)
        {
            samplerateValue = mediaMetadata[tm.Audio.Samplerate].Value;
        }
        // A missing or non-numeric sample rate leaves 0, which the switch below accepts like a
        // standard rate.
        uint.TryParse(samplerateValue, out sampleRate);

        uint bitDepth = 0;

        string bitdepthValue = string.Empty;
        if (mediaMetadata[tm.Audio.Bitdepth] != null)
        {
            bitdepthValue = mediaMetadata[tm.Audio.Bitdepth].Value;
        }
        // A missing or non-numeric bit depth likewise leaves 0, which counts as an accepted depth
        // below.
        uint.TryParse(bitdepthValue, out bitDepth);

        bool isLossless = false;
        if (mediaMetadata[tm.Audio.Weight] != null)
        {
            // Detect Tidal.
            var weight = mediaMetadata[tm.Audio.Weight].Value;
            // A weight of "lossless" matches in any letter case, but "Hi-Res" matches only when
            // written exactly so.
            isLossless = weight.ToUpperInvariant() == "LOSSLESS" || weight == "Hi-Res";
        }

        if (!isLossless)
        {
            if (mediaMetadata[tm.Audio.Codec] != null)
            {
                var codec = mediaMetadata[tm.Audio.Codec].Value;
                // Codec names match only in lower case. Without a lossless weight, only flac or
                // alac mark the audio as lossless.
                if (codec == "flac" || codec == "alac")
                {
                    isLossless = true;
                }
            }
        }

        if (isLossless)
        {
            // Sample rates outside the listed 44.1 kHz and 48 kHz families, such as 32000, give
            // Unknown even for lossless audio.
            switch (sampleRate)
            {
            case 0:
            case 44100:
            case 48000:
            case 88200:
            case 96000:
            case 176400:
            case 192000:
                switch (bitDepth)
                {
                case 0:
                case 16:
                case 24: 
                    // Medium means CD level or below: 44100 Hz at 16 bits gives Medium, while
                    // 44100 Hz at 24 bits or 96000 Hz at 16 bits gives High. A missing rate and
                    // depth, both 0, also give Medium.
                    if (sampleRate <= 44100 && bitDepth <= 16)
                        return EQuality.Medium;
                    else
                        return EQuality.High;
                default:
                    return EQuality.Unknown;
                }
            default:
                return EQuality.Unknown;
            }
        }

        // Lossy or unidentified audio is Low, including metadata with no quality tags at all.
        return EQuality.Low;
    }
}

public class MediaMetadataQualityIndicatorVisibleValueConverter : MvxValueConverter<IMediaMetadata, bool>
{
    #region Overrides
    protected override bool Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
    {
        return Convert(value, null);
    }
    #endregion Overrides

    /// <summary>
    /// Low and Unknown both hide the indicator. Null metadata grades as Unknown, so it hides the
    /// indicator too.
    /// </summary>
    public static bool Convert(IMediaMetadata mediaMetadata, ITagManager tagManager = null)
    {
        var quality = MediaMetadataQualityValueConverter.Convert(mediaMetadata, tagManager);
        switch (quality)
        {
            case EQuality.High:
            case EQuality.Medium:
                return true;
            default:
                return false;
        }
    }
}

public class InvertedMetadataQualityIndicatorVisibleValueConverter : MvxValueConverter<IMediaMetadata, bool>
{
    #region Overrides
    protected override bool Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
    {
        return Convert(value);
    }
    #endregion Overrides

    public static bool Convert(IMediaMetadata value, ITagManager tagManager = null)
    {
        // Because null metadata grades as Unknown, this returns true for it.
        return !MediaMetadataQualityIndicatorVisibleValueConverter.Convert(value, tagManager);
    }
}

public class MediaMetadataQualityTextValueConvertner
    : MvxValueConverter<IMediaMetadata, string>
{
    #region Overrides
    protected override string Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
    {
        return Convert(value);
    }
    #endregion Overrides

    public static string Convert(IMediaMetadata mediaMetadata, ITagManager tagManager = null)
    {
        // Null metadata grades as Unknown and reaches the default branch, so IsFromTidal is never
        // called on null.
        var quality = MediaMetadataQualityValueConverter.Convert(mediaMetadata, tagManager);
        switch (quality)
        {
            case EQuality.High:
                // High is labelled "MAX" for Tidal items and "HD" otherwise. Medium is labelled
                // "CD", and Low or Unknown get no text.
                var isFromTidal = mediaMetadata.IsFromTidal();
                var value = isFromTidal ? "MAX" : "HD";
                return value;
            case EQuality.Medium:
                return "CD";
            default:
                return string.Empty;
        }
    }
}
