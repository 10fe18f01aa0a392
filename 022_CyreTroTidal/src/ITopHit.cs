/*
 * Pairs a Value with a Type string, and both can be set.
 */
using Newtonsoft.Json;

namespace CyreTro.Tidal
{
    public interface ITopHit
    {
        Value Value { get; set; }

        string Type { get; set; }
    }
}
