/*
 * Large, medium and small IMixImage variants for a mix.
 */
using Newtonsoft.Json;

namespace CyreTro.Tidal
{
    public interface IMixImages
    {
        IMixImage Large { get; }
        IMixImage Medium { get; }
        IMixImage Small { get; }
    }
}
