using System;
using System.Globalization;

using MvvmCross;
using MvvmCross.Converters;

using CyreTro.Os.App;

namespace bravarex.Core.ValueConverters.MediaMetadata;

public class MediaMetadataCountValueConverter
    : MvxValueConverter<IMediaMetadata, string>
{
    private readonly ITagManager tm;
    private readonly ILocalisedTextProvider tp;

    #region Constructors
    public MediaMetadataCountValueConverter()
        : this(null, null)
    {
    }

    public MediaMetadataCountValueConverter(ITagManager tagManager, ILocalisedTextProvider textProvider)
    {
        this.tm = tagManager ?? new TagManager();
        // The text provider is resolved from the MvvmCross IoC container, which must be set up
        // before this converter is created.
        this.tp = textProvider ?? Mvx.IoCProvider.Resolve<ILocalisedTextProvider>();
    }
    #endregion

    #region Overrides
    protected override string Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
    {
        return Convert(value, this.tm, this.tp);
    }
    #endregion Overrides

    public static string Convert(IMediaMetadata value, ITagManager tagManager = null, ILocalisedTextProvider textProvider = null)
    {
        if (value == null) return string.Empty;

        var tm = tagManager ?? new TagManager();

        var tp = textProvider ?? Mvx.IoCProvider.Resolve<ILocalisedTextProvider>();

        var trackValue = value[tm.Audio.Tracks];
        if (trackValue != null)
        {
            // NOTE: Cannot do localised string.Format until OH App API supports Android style string formatting for 
            // localised resources e.g. %1$s - the number needs to come before the translated text, but string.Format 
            // puts the translated text before the number.
            return string.Format(trackValue.Value + " " + tp.Text("Tracks", "Tracks"));
        }
        return string.Empty;
    }
}
