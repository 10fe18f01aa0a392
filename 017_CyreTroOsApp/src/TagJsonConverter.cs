/*
 * Writes any ITag as an object holding only its numeric Id, so a tag with Id 12 becomes {"Id":12},
 * and writes a null tag as JSON null. Reading returns the deserialized SerializedTagV1 itself.
 * Unlike MediaDatumJsonConverter, no tag manager is involved.
 */
using System;

using Newtonsoft.Json;

using System.Reflection;

namespace CyreTro.Os.App
{
    public class TagJsonConverter : JsonConverter
    {
        public TagJsonConverter()
        {
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(ITag).GetTypeInfo().IsAssignableFrom(objectType.GetTypeInfo());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            return serializer.Deserialize<SerializedTagV1>(reader);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value != null)
                serializer.Serialize(writer, new SerializedTagV1(value as ITag));
            else
                writer.WriteNull();
        }
    }
}
