/*
 * Two string mix values for an artist: a master mix and a regular mix.
 */
namespace CyreTro.Tidal
{
    public interface IArtistMixes
    {
        string MasterArtistMix { get; }
        string ArtistMix { get; }
    }



}
