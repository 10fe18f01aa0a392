/*
 * Image descriptors read from JSON. Images takes its three strings from the single-letter keys L,
 * S and M. MixImages holds one MixImage for each of the LARGE, MEDIUM and SMALL keys, each with a
 * width, a height and a URL.
 */
using Newtonsoft.Json;

namespace CyreTro.Tidal
{
    using CyreTro.Os.App;

    class Images : IImages
    {
        [JsonProperty("L")]
        public string Large { get; set; }

        [JsonProperty("S")]
        public string Small { get;set;}

        [JsonProperty("M")]
        public string Medium { get; set; }
    }
    
    /// <summary>
    /// An image of a mix's graphic, by its id.
    /// </summary>
    public class Image
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }

    /// <summary>
    /// A single sized image, given directly by URL rather than by an id.
    /// </summary>
    class MixImage : IMixImage
    {
        [JsonProperty("width")]
        public int Width { get; set; }

        [JsonProperty("height")]
        public int Height { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }
    }

    class MixImages : IMixImages
    {
        /// <summary>
        /// Each interface-typed size is read through a converter parameterised with MixImage, the
        /// concrete class declared here.
        /// </summary>
        [JsonProperty("LARGE")]
        [JsonConverter(typeof(ConcreteTypeJsonConverter<MixImage>))]
        public IMixImage Large { get; set; }

        [JsonProperty("MEDIUM")]
        [JsonConverter(typeof(ConcreteTypeJsonConverter<MixImage>))]
        public IMixImage Medium { get; set; }

        [JsonProperty("SMALL")]
        [JsonConverter(typeof(ConcreteTypeJsonConverter<MixImage>))]
        public IMixImage Small { get; set; }
    }
}
