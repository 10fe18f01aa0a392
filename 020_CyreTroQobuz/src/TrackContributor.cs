/*
 * Maps a track contributor such as a performer or composer to its name and numeric id.
 */
using System;
using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
    public class TrackContributor : ITrackContributor
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("id")]
        public Int64 Id { get; set; }
    }
}
