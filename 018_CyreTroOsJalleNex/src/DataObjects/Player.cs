
namespace CyreTro.Os.JalleNex.DataObjects
{
    using System = global::System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "9.10.46.0 (Newtonsoft.Json v9.0.0.0)")]
    public class Player
    {
        [JsonProperty("id", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Id { get; set; }
        
        [JsonProperty("name", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Name { get; set; }
        
        [JsonProperty("sources", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public System.Collections.ObjectModel.ObservableCollection<Source> Sources { get; set; }
        
        [JsonProperty("links", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public System.Collections.ObjectModel.ObservableCollection<Link> Links { get; set; }

        public string ToJson()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
        
        public static Player FromJson(string data)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<Player>(data);
        }
    }
}
