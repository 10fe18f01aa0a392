
namespace CyreTro.Os.JalleNex.DataObjects
{
    using System = global::System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "9.10.46.0 (Newtonsoft.Json v9.0.0.0)")]
    public class DeviceConfigurationRecord
    {
        [JsonProperty("key", Required=Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Key { get; set; }
        
        [JsonProperty("type", Required=Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Type { get; set; }
        
        [JsonProperty("value", Required=Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public object Value { get; set; }
        
        [JsonProperty("reboot", Required=Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? Reboot { get; set; }
        
        [JsonProperty("maxLength", Required=Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? MaxLength { get; set; }
        
        [JsonProperty("default", Required=Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? Default { get; set; }
        
        [JsonProperty("min", Required=Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? Min { get; set; }
        
        [JsonProperty("max", Required=Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? Max { get; set; }
        
        [JsonProperty("values", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public System.Collections.ObjectModel.ObservableCollection<double> Values { get; set; }
        
        [JsonProperty("timestamp", Required=Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Timestamp { get; set; }
        
        [JsonProperty("links", Required=Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.ObjectModel.ObservableCollection<Link> Links { get; set; }

        public string ToJson()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
        
        public static DeviceConfigurationRecord FromJson(string data)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<DeviceConfigurationRecord>(data);
        }
    }
}
