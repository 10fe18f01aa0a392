/*
 * The JSON shape of a mixes page: MixesResponse holds Rows, each Row holds Modules, and a Module's
 * PagedList holds the mix items. Reaching the mixes means walking that chain, and any level is
 * null if its key is absent. Fields whose shape is not modelled, such as preTitle, showMore,
 * listFormat, layout and selfLink, are kept as untyped objects.
 */
namespace CyreTro.Tidal
{
    using System.Collections.Generic;

    using Newtonsoft.Json;
    using CyreTro.Os.App;

    class Module
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("width")]
        public int Width { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("preTitle")]
        public object PreTitle { get; set; }

        [JsonProperty("showMore")]
        public object ShowMore { get; set; }

        [JsonProperty("supportsPaging")]
        public bool SupportsPaging { get; set; }

        [JsonProperty("quickPlay")]
        public bool QuickPlay { get; set; }

        [JsonProperty("scroll")]
        public string Scroll { get; set; }

        [JsonProperty("listFormat")]
        public object ListFormat { get; set; }

        /// <summary>
        /// Holds the module's mix items; PagedList reads each one as a MixItem.
        /// </summary>
        [JsonProperty("pagedList")]
        public PagedList PagedList { get; set; }

        [JsonProperty("layout")]
        public object Layout { get; set; }
    }

    class Row
    {
        [JsonProperty("modules")]
        public List<Module> Modules { get; set; }
    }

    class MixesResponse
    {
        [JsonProperty("selfLink")]
        public object SelfLink { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("rows")]
        public List<Row> Rows { get; set; }
    }
}
