/*
 * Maps one label object from the JSON API onto IRecordLabel, binding snake_case keys such as
 * supplier_id and albums_count to the matching properties.
 */
using System;

using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
    public class RecordLabel : IRecordLabel
    {
        [JsonProperty("id")]
        public String Id { get; set; }

        [JsonProperty("name")]
        public String Name { get; set; }

        [JsonProperty("slug")]
        public String Slug { get; set; }

        [JsonProperty("supplier_id")]
        public String SupplierId { get; set; }

        [JsonProperty("albums_count")]
        public Int64 AlbumsCount { get; set; }
    }
}
