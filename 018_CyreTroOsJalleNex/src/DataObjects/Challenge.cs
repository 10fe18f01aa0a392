
namespace CyreTro.Os.JalleNex.DataObjects
{
    using System = global::System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "9.10.46.0 (Newtonsoft.Json v9.0.0.0)")]
    public class Challenge
    {
        [JsonProperty("challenge", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Challenge1 { get; set; }

        public string ToJson()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
        
        public static Challenge FromJson(string data)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<Challenge>(data);
        }
    }
}
