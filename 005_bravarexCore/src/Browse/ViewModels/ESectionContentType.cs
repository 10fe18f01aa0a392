/*
 * Kinds of content a browse section shows, from container and track cells to provider-specific
 * cells.
 */
namespace bravarex.Core.Browse.ViewModels
{
    public enum ESectionContentType
    {
        Container,
        WideContainer,
        UltraWideContainer,
        Track,
        StackedTrack,
        Bubble,
        StackedBubble,
        DeezerMix,
        DeezerUpsell
    }
}
