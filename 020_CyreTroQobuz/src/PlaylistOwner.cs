/*
 * Holds a playlist owner's numeric id and name from the JSON keys id and name.
 */
using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
    public class PlaylistOwner : IPlaylistOwner
    {
        [JsonProperty("id")]
        public uint Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
