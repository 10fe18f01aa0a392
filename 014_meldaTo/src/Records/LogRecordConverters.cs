/*
 * Json.NET converter for reading ILogProperty values back. CanConvert accepts any type assignable
 * to T. ReadJson loads the JSON object, asks Create for a concrete instance and fills it from that
 * same object. CanWrite is false, so writing uses Json.NET's default serialization.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace meldaTo.Records
{
    /// <summary>
    /// Manages the JSON conversions for Log Properties.
    /// </summary>
    public class LogPropertyConverter : JsonCreationConverter<ILogProperty>
    {
        protected override ILogProperty Create(Type objectType, JObject jObject)
        {
            // Every ILogProperty is read as a LogProperty, whatever the JSON contains.
            return new LogProperty();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }

    public abstract class JsonCreationConverter<T> : JsonConverter
    {
        protected abstract T Create(Type objectType, JObject jObject);
 

        public override bool CanConvert(Type objectType)
        {
            return typeof(T).GetTypeInfo().IsAssignableFrom(objectType.GetTypeInfo());
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
        {
            JObject jObject = JObject.Load(reader);

            T result = Create(objectType, jObject);
            // A fresh reader over the loaded JObject is needed because JObject.Load has already
            // consumed the original reader.
            serializer.Populate(jObject.CreateReader(), result);

            return result;
        }
    }

}
