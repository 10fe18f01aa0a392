/*
 * Turns an info-metatext item into a display title by passing its Metatext to
 * MediaMetadataTitleValueConverter.Convert along with a tag manager. The binding override and the
 * static Convert share one path. The instance passes the tag manager fixed at construction, while
 * static callers that pass none get a fresh TagManager on each call.
 */
using System.Globalization;

using MvvmCross.Converters;

using CyreTro.Os.App;

namespace bravarex.Core.ValueConverters.MediaMetadata;

public class InfoMetatextTitleValueConverter
    : MvxValueConverter<IInfoMetatext, string>
{
    private readonly ITagManager tagManager;

    #region Constructors
    public InfoMetatextTitleValueConverter()
        : this(null)
    {
    }

    public InfoMetatextTitleValueConverter(ITagManager tagManager)
    {
        this.tagManager = tagManager ?? new TagManager();
    }
    #endregion

    #region Overrides
    protected override string Convert(IInfoMetatext value, Type targetType, object parameter, CultureInfo culture)
    {
        return Convert(value, this.tagManager);
    }
    #endregion Overrides

    public static string Convert(IInfoMetatext value, ITagManager tm = null)
    {
        if (value == null)
        {
            // A null item shows "..." as a placeholder instead of an empty title.
            return "...";
        }
        var tagManager = tm ?? new TagManager();
        return MediaMetadataTitleValueConverter.Convert(value.Metatext, tagManager);
    }
}
