
namespace CyreTro.Os.JalleNex.DataObjects
{
    using System = global::System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "9.10.46.0 (Newtonsoft.Json v9.0.0.0)")]
    public class ProofOfLocality
    {
        [JsonProperty("sessionId", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string SessionId { get; set; }
        
        [JsonProperty("localityProof", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string LocalityProof { get; set; }

        public string ToJson()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
        
        public static ProofOfLocality FromJson(string data)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<ProofOfLocality>(data);
        }
    }
}
