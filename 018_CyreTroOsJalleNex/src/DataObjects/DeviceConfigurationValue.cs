namespace CyreTro.Os.JalleNex.DataObjects
{
    using System = global::System;
    using Newtonsoft.Json;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "9.10.46.0 (Newtonsoft.Json v9.0.0.0)")]
    public class DeviceConfigurationValue
    {
        private System.Collections.Generic.IDictionary<string, object> _additionalProperties = new System.Collections.Generic.Dictionary<string, object>();

        [JsonExtensionData]
        public System.Collections.Generic.IDictionary<string, object> AdditionalProperties
        {
            get { return _additionalProperties; }
            set { _additionalProperties = value; }
        }

        public string ToJson()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

        public static DeviceConfigurationValue FromJson(string data)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<DeviceConfigurationValue>(data);
        }
    }
}
