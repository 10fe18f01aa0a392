/*
 * Writes a string property to JSON as one of two fixed markers that show only whether a password
 * was present, never its value. Reading always yields null, so the original cannot be recovered
 * from the output.
 */
using System;
using Newtonsoft.Json;

namespace bravarex.Core.Support.JsonConverters
{
    class ObfuscatePasswordJsonConverter : JsonConverter
    {
        internal const string kGiven = "Given";
        internal const string kNotGiven = "Not given";

        public override bool CanWrite => true;
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            return null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Null, empty and non-string values all count as not given.
            if (string.IsNullOrEmpty(value as string))
            {
                serializer.Serialize(writer, kNotGiven);
            }
            else
            {
                serializer.Serialize(writer, kGiven);
            }
        }
    }
}
