
namespace CyreTro.Os.JalleNex.DataObjects
{
    using System = global::System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "9.10.46.0 (Newtonsoft.Json v9.0.0.0)")]
    public class AssociatedDevice
    {
        [JsonProperty("id", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Id { get; set; }
        
        [JsonProperty("serialNumber", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string SerialNumber { get; set; }
        
        [JsonProperty("category", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public AssociatedDeviceCategory? Category { get; set; }
        
        [JsonProperty("model", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Model { get; set; }
        
        [JsonProperty("name", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public string Name { get; set; }
        
        [JsonProperty("links", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public System.Collections.ObjectModel.ObservableCollection<Link> Links { get; set; }
        
        [JsonProperty("deviceCapabilities", Required=Required.Default, NullValueHandling=NullValueHandling.Ignore)]
        public DeviceCapabilities DeviceCapabilities { get; set; }

        public string ToJson()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
        
        public static AssociatedDevice FromJson(string data)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<AssociatedDevice>(data);
        }
    }
}
