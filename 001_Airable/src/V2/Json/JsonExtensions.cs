// Reading arrays, dictionaries and dates out of the service's JSON.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Airable.V2.Json.Newtonsoft
{
    public static class JsonExtensions
    {
        /// <summary>
        /// Null when the key is missing, is not an array, or any of its entries cannot be read.
        /// </summary>
        public static IReadOnlyList<T> ParseArrayOf<T>(this JToken json, string key, Func<JToken, T> parse)
        {
            if (!(json?[key] is JArray array))
            {
                return null;
            }

            var items = array.Select(parse).ToList();
            return items.Any(i => i == null) ? null : items;
        }

        /// <summary>
        /// Null when the key is missing or is not an array; entries of unknown types are left out.
        /// </summary>
        public static IReadOnlyList<IAirableObject> ParseArrayOfAirableObjects(this JToken json, string key, IAirableObjectDeserializer objectDeserializer)
        {
            if (!(json?[key] is JArray array))
            {
                return null;
            }

            return array.Select(objectDeserializer.LoadFromJson).Where(o => o != null).ToList();
        }

        /// <summary>
        /// Empty when the key is missing; null when it is not an object.
        /// </summary>
        public static IReadOnlyDictionary<string, T> ParseDictionaryOf<T>(this JToken json, string key, Func<JToken, T> parse)
        {
            var value = json?[key];
            if (value == null)
            {
                return new Dictionary<string, T>();
            }

            return (value as JObject)?.Properties().ToDictionary(p => p.Name, p => parse(p.Value));
        }

        /// <summary>
        /// The API's dates are ISO 8601 (e.g. "2019-05-24"); anything else gives null.
        /// </summary>
        public static DateTime? ParseApiDateTime(this string value)
        {
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var date)
                ? date
                : (DateTime?)null;
        }
    }
}
