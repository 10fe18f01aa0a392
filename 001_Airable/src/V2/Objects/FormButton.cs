/*
 * Parses a form button's title, kind and target URL from JSON. The kind comes from "type" or, when
 * that is empty, from the last entry of the "id" array. It is matched case-insensitively against
 * submit, cancel and forward, and anything else becomes Unknown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Airable.V2.Objects
{
    public class FormButton
    {
        private static class Fields
        {
            public const string Title = "title";
            public const string Type = "type";
            public const string Url = "url";
        }

        /// <summary>
        /// Keys are lower case because GetButtonType lowers its input before the lookup.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, EFormButtonType> kButtonTypeLookup = new Dictionary<string, EFormButtonType>
        {
            { "submit", EFormButtonType.Submit },
            { "cancel", EFormButtonType.Cancel },
            { "forward", EFormButtonType.Forward },
        };

        public FormButton(string title, EFormButtonType type, string url) {
            Title = title;
            Type = type;
            Url = url;
        }

        public string Title { get; }
        public EFormButtonType Type { get; }
        public string Url { get; }

        public static FormButton FromJson(JToken json)
        {
            if (json == null)
            {
                return null;
            }

            string typeString = json.Value<string>(Fields.Type);
            // Example: with no "type" and an id array ending in "Forward", the value "Forward"
            // maps to Forward; an empty array gives an empty string and so Unknown.
            if (String.IsNullOrEmpty(typeString))
            {
                typeString = json.ParseArrayOf(
                    "id",
                    j => j.Value<string>())?.LastOrDefault() ?? String.Empty;
            }

            EFormButtonType type = GetButtonType(typeString);
            return new FormButton(
                json.Value<string>(Fields.Title),
                type,
                json.Value<string>(Fields.Url));
        }

        /// <summary>
        /// Null or empty input, and any value not in the table, both give Unknown rather than an
        /// exception.
        /// </summary>
        private static EFormButtonType GetButtonType( string value )
        {
            if ( String.IsNullOrEmpty( value ) )
            {
                return EFormButtonType.Unknown;
            }

            string checkValue = value.ToLower();
            EFormButtonType result;
            if ( !kButtonTypeLookup.TryGetValue(checkValue, out result ) )
            {
                return EFormButtonType.Unknown;
            }

            return result;
        }
    }
}
