using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace CyreTro.Os.JalleNex.DataObjects {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "9.10.46.0 (Newtonsoft.Json v9.0.0.0)")]
    public class Link {
        [JsonProperty("rel", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Rel { get; set; }
        
        [JsonProperty("href", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Href { get; set; }
        
        public string ToJson() {
            return JsonConvert.SerializeObject(this);
        }
        
        public static Link FromJson(string data) {
            return JsonConvert.DeserializeObject<Link>(data);
        }
    }
    
}
