/*
 * One mix response entry: its Type string and its item, which is read as a track through a
 * converter parameterised with Track.
 */
namespace CyreTro.Tidal
{
    using System;

    using Newtonsoft.Json;

    using CyreTro.Os.App;

    class MixResponse : IMixResponse
    {
        [JsonProperty("item")]
        [JsonConverter(typeof(ConcreteTypeJsonConverter<Track>))]
        public ITrack Item { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
