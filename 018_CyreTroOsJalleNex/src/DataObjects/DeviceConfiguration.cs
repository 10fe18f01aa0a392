
namespace CyreTro.Os.JalleNex.DataObjects
{
    using System = global::System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "9.10.46.0 (Newtonsoft.Json v9.0.0.0)")]
    public class DeviceConfiguration
    {
        [JsonProperty("metadata", Required=Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public Metadata Metadata { get; set; }
        
        [JsonProperty("configuration", Required=Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.ObjectModel.ObservableCollection<DeviceConfigurationRecord> Configuration { get; set; }

        public string ToJson()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
        
        public static DeviceConfiguration FromJson(string data)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<DeviceConfiguration>(data);
        }
    }
}
