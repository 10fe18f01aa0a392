/*
 * Turns the audio published tag into display text. The binding override takes the format string
 * from the converter parameter, or else from FormatString. The static Convert reads the tag, and
 * ConvertFromTagValue parses and formats it. A missing tag gives empty text, and unparsable text
 * gives "????".
 */
using System;
using System.Globalization;

using MvvmCross.Converters;

using CyreTro.Os.App;

namespace bravarex.Core.ValueConverters.MediaMetadata;

public class MediaMetadataPublishedConverter
    : MvxValueConverter<IMediaMetadata, string>
{
    private const string kDefaultValueUnset = "";
    private const string kDefaultValueUnparsable = "????";

    private readonly ITagManager tagManager;

    /// <summary>
    /// This format is used when the binding passes no parameter. Null means the culture's short
    /// date pattern is used.
    /// </summary>
    public string FormatString { get; }

    #region Constructors
    public MediaMetadataPublishedConverter()
        : this(null, null)
    {
    }

    public MediaMetadataPublishedConverter(ITagManager tagManager, string formatString = null)
    {
        this.FormatString = formatString;
        this.tagManager = tagManager ?? new TagManager();
    }
    #endregion

    #region Overrides
    protected override string Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
    {
        // The parameter is cast directly, so it has to be a string or null.
        var formatString = (string)parameter ?? this.FormatString;

        return Convert(value, formatString, this.tagManager);
    }
    #endregion Overrides

    public static string Convert(IMediaMetadata value, string formatString, ITagManager tagManager = null)
    {
        var tm = tagManager ?? new TagManager();

        string publishedString = value?[tm.Audio.Published]?.Value;
        if (publishedString == null)
        {
            return kDefaultValueUnset;
        }

        return ConvertFromTagValue(publishedString, formatString);
    }

    public static string ConvertFromTagValue(string publishedString, string formatString)
    {
        DateTime publishedDateTime;
        // Parsing uses the current culture, so the same tag text may parse differently, or fail,
        // on devices set to another culture.
        if (!DateTime.TryParse(publishedString, out publishedDateTime))
        {
            return kDefaultValueUnparsable;
        }

        if (formatString == null)
        {
            // ToShortDateString also follows the current culture.
            return publishedDateTime.ToShortDateString();
        }

        // Any DateTime format string works here; for example, "yyyy" keeps only the year.
        return publishedDateTime.ToString(formatString);
    }
}
