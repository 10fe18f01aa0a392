
namespace CyreTro.Os.JalleNex.DataObjects
{
    using System = global::System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "9.10.46.0 (Newtonsoft.Json v9.0.0.0)")]
    public class GroupedPlayableItem
    {
        [JsonProperty("playableItem", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public PlayableItem PlayableItem { get; set; }
        
        [JsonProperty("index", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public int? Index { get; set; }
        
        [JsonProperty("groupId", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string GroupId { get; set; }

        public string ToJson()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
        
        public static GroupedPlayableItem FromJson(string data)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<GroupedPlayableItem>(data);
        }
    }
}
