/*
 * Holds a track's two mix strings, read from the MASTER_TRACK_MIX and TRACK_MIX JSON keys.
 */
using System;
using Newtonsoft.Json;

namespace CyreTro.Tidal
{
    public class TrackMixes : ITrackMixes
    {
        [JsonProperty("MASTER_TRACK_MIX")]
        public String MasterTrackMix { get; set; }

        [JsonProperty("TRACK_MIX")]
        public String TrackMix { get; set; }
    }
}
