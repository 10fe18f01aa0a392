/*
 * Mix contract: a string id, titles, a Graphic, sized images, untyped sharing images, a mix type
 * and a content behavior.
 */
namespace CyreTro.Tidal
{

    public interface IMix
    {
        string Id { get; }
        string Title { get; }
        string SubTitle { get; }
        Graphic Graphic { get; }
        IMixImages Images { get; }
        object SharingImages { get; }
        string MixType { get; }
        string ContentBehavior { get; }
        string ShortSubtitle { get; }
    }
}
