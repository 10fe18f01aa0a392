
namespace CyreTro.Os.JalleNex.DataObjects
{
    using System = global::System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "9.10.46.0 (Newtonsoft.Json v9.0.0.0)")]
    public class SourceMetadata
    {
        [JsonProperty("sourceIndex", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string SourceIndex { get; set; }
        
        [JsonProperty("systemName", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string SystemName { get; set; }
        
        public string ToJson()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
        
        public static SourceMetadata FromJson(string data)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<SourceMetadata>(data);
        }
    }
}
