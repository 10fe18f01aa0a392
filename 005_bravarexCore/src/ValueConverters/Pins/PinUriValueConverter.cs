/*
 * Reads the URI tag from an assigned pin's media preset. It returns empty text for unassigned pins
 * or when the URI is missing.
 */
using CyreTro.Os.App;
using bravarex.Core.Pins;

namespace bravarex.Core.ValueConverters.Pins;

public static class PinUriValueConverter
{
    /// <summary>
    /// One TagManager is shared by every call.
    /// </summary>
    private static readonly ITagManager tagManager = new TagManager();

    public static string Convert(IPin pin)
    {
        if (!pin.IsAssigned)
        {
            return string.Empty;
        }

        return pin.MediaPreset[tagManager.Pins.Uri]?.Value ?? string.Empty;
    }
}
