/*
 * Pairs one ITrack item with a string Type value.
 */
namespace CyreTro.Tidal
{
    public interface IMixResponse
    {
        ITrack Item { get; }
        string Type { get; }
    }
}
