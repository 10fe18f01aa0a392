/*
 * Replaces a string property in JSON output with one of two fixed labels that tell only whether a
 * username was set. ReadJson returns null, so deserialising gives back no username.
 */
using System;
using Newtonsoft.Json;

namespace bravarex.Core.Support.JsonConverters
{
    class ObfuscateUsernameJsonConverter : JsonConverter
    {
        private const string kUsernameEmpty = "No Username";
        private const string kUsernamePresent = "Username Present";

        public override bool CanWrite => true;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }

        public override object ReadJson(JsonReader reader, Type objectType,
            object existingValue, JsonSerializer serializer)
        {
            return null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A non-string value casts to null and is reported as empty.
            var s = !string.IsNullOrEmpty(value as string) ? kUsernamePresent : kUsernameEmpty;
            serializer.Serialize(writer, s);
        }
    }
}
