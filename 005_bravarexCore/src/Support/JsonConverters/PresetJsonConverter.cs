using System.Reflection;
using CyreTro.Os.App;
using Newtonsoft.Json;

namespace bravarex.Core.Support
{
    /// <summary>
    /// A preset belongs to a device's live playlist and does not outlive it, so saved state keeps null in its place.
    /// </summary>
    internal class PresetJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(IMediaPreset).GetTypeInfo().IsAssignableFrom(objectType.GetTypeInfo());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            reader.Skip();
            return null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteNull();
        }
    }
}
