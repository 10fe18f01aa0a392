
namespace CyreTro.Os.JalleNex.DataObjects
{
    using System = global::System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "9.10.46.0 (Newtonsoft.Json v9.0.0.0)")]
    public class PlaylistWindow
    {
        [JsonProperty("id", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Id { get; set; }
        
        [JsonProperty("version", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Version { get; set; }
        
        [JsonProperty("index", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? Index { get; set; }
        
        [JsonProperty("count", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? Count { get; set; }
        
        [JsonProperty("totalItems", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? TotalItems { get; set; }
        
        [JsonProperty("totalItemGroups", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? TotalItemGroups { get; set; }
        
        [JsonProperty("totalSingletonItems", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? TotalSingletonItems { get; set; }
        
        [JsonProperty("items", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public System.Collections.ObjectModel.ObservableCollection<GroupedPlayableItem> Items { get; set; }

        public string ToJson()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
        
        public static PlaylistWindow FromJson(string data)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<PlaylistWindow>(data);
        }
    }
}
