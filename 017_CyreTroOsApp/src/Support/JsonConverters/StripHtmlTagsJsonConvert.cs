/*
 * Newtonsoft converter that removes HTML-like tags from strings on read and writes strings back
 * unchanged.
 */
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace CyreTro.Os.App.Support.JsonConverters
{
    public class StripHtmlTagsJsonConvert : JsonConverter<string>
    {
        public override string ReadJson(JsonReader reader, System.Type objectType, string existingValue,
            bool hasExistingValue, JsonSerializer serializer)
        {
            var value = serializer.Deserialize<string>(reader);
            // The lazy pattern removes each shortest <…> run, so "<b>Hi</b>" gives "Hi". Tags that
            // span a newline are not matched, and a null value stays null.
            return value == null ? null : Regex.Replace(value, "<.*?>", string.Empty);
        }

        public override void WriteJson(JsonWriter writer, string value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }
}
