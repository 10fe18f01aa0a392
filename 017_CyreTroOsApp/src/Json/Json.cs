/*
 * Holds a small JSON value model and converts Newtonsoft tokens into it. Values serialise
 * themselves to compact text, and containers recurse into their members, writing a null member as
 * null. JsonParser reads one complete value and maps each token type to the matching class.
 * Strings and object keys are escaped with JsonConvert.ToString, while literals are written
 * exactly as stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyreTro.Os.App
{
    /// <summary>A JSON value; Serialise gives its compact JSON text.</summary>
    public abstract class JsonValue
    {
        /// <summary>
        /// One shared instance stands for every JSON null: null strings convert to it and null
        /// members serialise as it.
        /// </summary>
        public static readonly JsonValue Null = new JsonLiteral("null");

        public abstract string Serialise();

        public override string ToString() => Serialise();

        /// <summary>
        /// A null string becomes the null literal rather than a quoted empty string.
        /// </summary>
        public static implicit operator JsonValue(string aValue) => aValue == null ? Null : new JsonString(aValue);
        public static implicit operator JsonValue(long aValue) => new JsonInteger(aValue);
        public static implicit operator JsonValue(bool aValue) => new JsonLiteral(aValue ? "true" : "false");
    }

    /// <summary>true, false, null or a non-integral number, kept as its JSON text.</summary>
    public class JsonLiteral : JsonValue
    {
        private readonly string iText;

        public JsonLiteral(string aText)
        {
            iText = aText;
        }

        public override string Serialise() => iText;
    }

    public class JsonString : JsonValue
    {
        public JsonString(string aValue)
        {
            Value = aValue;
        }

        public string Value { get; }

        public override string Serialise() => JsonConvert.ToString(Value);
    }

    public class JsonInteger : JsonValue
    {
        public JsonInteger(long aValue)
        {
            Value = aValue;
        }

        public long Value { get; }

        /// <summary>
        /// Invariant culture keeps the minus sign and digits the same whatever the machine's
        /// culture.
        /// </summary>
        public override string Serialise() => Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public class JsonArray : JsonValue, IEnumerable<JsonValue>
    {
        private readonly List<JsonValue> iValues;

        public JsonArray()
        {
            iValues = new List<JsonValue>();
        }

        public JsonArray(IEnumerable<JsonValue> aValues)
        {
            iValues = new List<JsonValue>(aValues);
        }

        public void Add(JsonValue aValue) => iValues.Add(aValue);

        public override string Serialise() => "[" + string.Join(",", iValues.Select(v => (v ?? Null).Serialise())) + "]";

        public IEnumerator<JsonValue> GetEnumerator() => iValues.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Members keep the order they were added in; the indexer gives null for a missing key.</summary>
    public class JsonObject : JsonValue, IEnumerable<KeyValuePair<string, JsonValue>>
    {
        private readonly List<KeyValuePair<string, JsonValue>> iMembers;

        public JsonObject()
        {
            iMembers = new List<KeyValuePair<string, JsonValue>>();
        }

        public JsonObject(IEnumerable<KeyValuePair<string, JsonValue>> aMembers)
        {
            iMembers = new List<KeyValuePair<string, JsonValue>>(aMembers);
        }

        public void Add(string aKey, JsonValue aValue) => iMembers.Add(new KeyValuePair<string, JsonValue>(aKey, aValue));

        /// <summary>
        /// Add does not check for an existing key, so duplicates can exist; the indexer returns the
        /// first one, while Serialise writes all of them.
        /// </summary>
        public JsonValue this[string aKey] => iMembers.Where(m => m.Key == aKey).Select(m => m.Value).FirstOrDefault();

        public override string Serialise()
            => "{" + string.Join(",", iMembers.Select(m => JsonConvert.ToString(m.Key) + ":" + (m.Value ?? Null).Serialise())) + "}";

        public IEnumerator<KeyValuePair<string, JsonValue>> GetEnumerator() => iMembers.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class JsonParser
    {
        /// <summary>Parses JSON text; malformed text throws.</summary>
        public static JsonValue Parse(string aText)
        {
            // Date-like strings stay strings instead of becoming dates, and non-integral numbers
            // are read as decimal rather than double before being kept as literal text.
            using (var reader = new JsonTextReader(new StringReader(aText)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal })
            {
                var token = JToken.ReadFrom(reader);
                // Any token after the first value counts as extra content, so "1 2" or "{}{}"
                // throws instead of returning the first value.
                if (reader.Read())
                {
                    throw new JsonReaderException("Unexpected text after the JSON value");
                }
                return Convert(token);
            }
        }

        private static JsonValue Convert(JToken aToken)
        {
            switch (aToken.Type)
            {
                case JTokenType.Object:
                    // Members keep the order they have in the text, and each value is converted
                    // recursively.
                    return new JsonObject(((JObject)aToken).Properties().Select(p => new KeyValuePair<string, JsonValue>(p.Name, Convert(p.Value))));
                case JTokenType.Array:
                    return new JsonArray(aToken.Select(Convert));
                case JTokenType.String:
                    return new JsonString((string)aToken);
                case JTokenType.Integer:
                    return new JsonInteger((long)aToken);
                case JTokenType.Null:
                    return JsonValue.Null;
                default:
                    // Booleans, non-integral numbers and any other token type are kept as their
                    // unindented JSON text, so true serialises back as true and 1.5 as 1.5.
                    return new JsonLiteral(aToken.ToString(Formatting.None));
            }
        }
    }
}
