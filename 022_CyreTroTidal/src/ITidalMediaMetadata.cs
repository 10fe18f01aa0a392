/*
 * Exposes a track's media metadata as an array of tag strings.
 */
namespace CyreTro.Tidal
{
    public interface ITidalMediaMetadata
    {
        string[] Tags { get; }
    }
}
