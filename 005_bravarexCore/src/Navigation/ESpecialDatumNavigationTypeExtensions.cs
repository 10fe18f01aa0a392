/*
 * Flag tests over ESpecialNavigationType: each method reports whether a given bit is set, so one
 * value that combines several flags answers true for each of them.
 */
namespace bravarex.Core.Navigation;

public static class ESpecialDatumNavigationTypeExtensions
{
    public static bool IsActions (this ESpecialNavigationType type)
    {
        return (type & ESpecialNavigationType.Actions) != 0;
    }

    public static bool IsPinsSelection (this ESpecialNavigationType type)
    {
        // The equality test matches ShowPinSelection whatever bits it holds, and any other value
        // that shares a bit with PinSelection also counts.
        return type == ESpecialNavigationType.ShowPinSelection || (type & ESpecialNavigationType.PinSelection) != 0;
    }

    public static bool IsInfo (this ESpecialNavigationType type)
    {
        return (type & ESpecialNavigationType.ShowInformation) != 0;
    }

    public static bool IsSortingOptions (this ESpecialNavigationType type)
    {
        return (type & ESpecialNavigationType.ShowSortingOptions) != 0;
    }

    public static bool IsShowArtwork (this ESpecialNavigationType type)
    {
        return (type & ESpecialNavigationType.ShowArtwork) != 0;
    }

    public static bool IsViewArtist (this ESpecialNavigationType type)
    {
        return (type & ESpecialNavigationType.ShowArtist) != 0;
    }
}
