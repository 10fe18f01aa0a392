
namespace CyreTro.Os.JalleNex.DataObjects
{
    using System = global::System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "9.10.46.0 (Newtonsoft.Json v9.0.0.0)")]
    public class PlaylistSummary
    {
        [JsonProperty("id", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Id { get; set; }
        
        [JsonProperty("version", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Version { get; set; }
        
        [JsonProperty("created", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Created { get; set; }
        
        [JsonProperty("modified", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Modified { get; set; }
        
        [JsonProperty("artworkThumbnails", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public System.Collections.ObjectModel.ObservableCollection<string> ArtworkThumbnails { get; set; }
        
        [JsonProperty("name", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Name { get; set; }
        
        [JsonProperty("totalItems", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? TotalItems { get; set; }
        
        [JsonProperty("totalDuration", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? TotalDuration { get; set; }
        
        [JsonProperty("links", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public System.Collections.ObjectModel.ObservableCollection<Link> Links { get; set; }

        public string ToJson()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
        
        public static PlaylistSummary FromJson(string data)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<PlaylistSummary>(data);
        }
    }
}
