using System;
using Newtonsoft.Json;

namespace garviZo.ResponseModels
{
    /// <summary>
    /// Escapes strings as they are read and writes them back unchanged, so serialising and then
    /// deserialising again escapes them a second time.
    /// </summary>
    public class EscapedStringJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        /// <summary>
        /// A JSON null deserialises to a null string, which is returned as null without
        /// escaping.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var value = serializer.Deserialize<string>(reader);
            return value == null ? null : Uri.EscapeDataString(value);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }
}
