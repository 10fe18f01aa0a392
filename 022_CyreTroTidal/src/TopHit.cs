using System.Collections.Generic;
using Newtonsoft.Json;

namespace CyreTro.Tidal
{
    /// <summary>
    /// One hit of a top-hits search; Type (TRACKS, ALBUMS, ARTISTS, PLAYLISTS, VIDEOS) says which kind Value holds.
    /// </summary>
    public class TopHit : ITopHit
    {
        [JsonProperty("value")]
        public Value Value { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }

    /// <summary>
    /// The reply of a top-hits search.
    /// </summary>
    class TopHitResponse
    {
        [JsonProperty("topHits")]
        public List<TopHit> TopHits { get; set; }
    }
}
