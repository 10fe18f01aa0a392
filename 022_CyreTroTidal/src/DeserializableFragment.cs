/*
 * One page of a list response: Items plus Offset, Limit and the overall count, which the JSON
 * supplies as "totalNumberOfItems".
 */
namespace CyreTro.Tidal
{
    using System.Collections.Generic;

    using Newtonsoft.Json;

    class DeserializableFragment<T>
    {
        [JsonProperty(PropertyName = "totalNumberOfItems")]
        public uint Total { get; set; }

        public uint Limit { get; set; }

        public uint Offset { get; set; }

        public List<T> Items { get; set; }
    }
}
