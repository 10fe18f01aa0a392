/*
 * The items of a module's paged list, with each element read through a converter parameterised
 * with MixItem.
 */
namespace CyreTro.Tidal
{
    using System.Collections.Generic;

    using Newtonsoft.Json;

    using CyreTro.Os.App;

    class PagedList
    {
        [JsonProperty("items", ItemConverterType = typeof(ConcreteTypeJsonConverter<MixItem>))]
        public List<IMix> Mixes { get; set; }
    }
}
