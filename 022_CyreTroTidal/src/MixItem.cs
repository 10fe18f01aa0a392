/*
 * A mix entry as read from JSON: its id, titles, type, content behaviour and visuals. Graphic
 * carries a type, some text and a list of Image id/type pairs, while Images holds the sized mix
 * images. SharingImages stays an untyped object.
 */
namespace CyreTro.Tidal
{
    using System.Collections.Generic;

    using Newtonsoft.Json;

    using CyreTro.Os.App;

    public class Graphic
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("images")]
        public List<Image> Images { get; set; }
    }

    class MixItem : IMix
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("subTitle")]
        public string SubTitle { get; set; }

        [JsonProperty("graphic")]
        public Graphic Graphic { get; set; }

        /// <summary>
        /// The converter is parameterised with MixImages, the concrete class behind this
        /// interface-typed property.
        /// </summary>
        [JsonProperty("images")]
        [JsonConverter(typeof(ConcreteTypeJsonConverter<MixImages>))]
        public IMixImages Images { get; set; }

        [JsonProperty("sharingImages")]
        public object SharingImages { get; set; }

        [JsonProperty("mixType")]
        public string MixType { get; set; }

        [JsonProperty("contentBehavior")]
        public string ContentBehavior { get; set; }
        [JsonProperty("shortSubtitle")]
        public string ShortSubtitle { get; set; }
    }
}
