/*
 * Holds two mix ids as strings, the type that GetMixTracks takes.
 */
namespace CyreTro.Tidal
{
    public interface ITrackMixes
    {
        string MasterTrackMix { get; }

        string TrackMix { get; }
    }
}
