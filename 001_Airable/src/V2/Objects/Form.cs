/*
 * Parses a form object: its title, the URL it posts to, a list of input fields and a list of
 * buttons. The public FromJson and FromJsonIgnoringOptions overloads all end in one private
 * FromJson, whose flag selects the FormField parser for each field. The ignoring variant gives
 * every field an empty options dictionary instead of reading "options". FormField turns each
 * field's JSON into a parameter id, a type mapped from a lookup table, descriptive texts, a
 * prefilled value, a required flag and the options.
 */
using Airable.V2;

using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;

namespace Airable.V2.Objects
{
    public class Form : AirableObject
    {
        public const string kTypeString = @"form";

        private static class Fields
        {
            public const string Title = @"title";
            /// <summary>
            /// The post URL is the JSON "url" field.
            /// </summary>
            public const string PostUrl = @"url";
            public const string FormFields = @"fields";
            public const string FormButtons = @"buttons";
        }

        public Form(AirableObjectId id, string title, string postUrl, IEnumerable<FormField> fields, IEnumerable<FormButton> buttons)
            : base(id)
        {
            this.Title = title;
            this.PostUrl = postUrl;
            this.FormFields = fields;
            this.FormButtons = buttons;
        }

        public string Title { get; }
        public string PostUrl { get; }
        public IEnumerable<FormField> FormFields { get; }
        public IEnumerable<FormButton> FormButtons { get; }

        /// <summary>
        /// These id-less overloads read the id from the JSON and return null for an invalid one;
        /// the overloads that take an id skip that check.
        /// </summary>
        public static Form FromJson(JToken json)
        {
            AirableObjectId id = AirableObjectId.FromJson(json);
            if (!id.IsValid)
            {
                return null;
            }

            return Form.FromJson(id, json);
        }

        public static Form FromJsonIgnoringOptions(JToken json)
        {
            AirableObjectId id = AirableObjectId.FromJson(json);
            if (!id.IsValid)
            {
                return null;
            }

            return Form.FromJsonIgnoringOptions(id, json);
        }

        public static Form FromJson(AirableObjectId id, JToken json)
        {
            return Form.FromJson(id, json, false);
        }

        public static Form FromJsonIgnoringOptions(AirableObjectId id, JToken json)
        {
            return Form.FromJson(id, json, true);
        }

        private static Form FromJson(AirableObjectId id, JToken json, bool ignoreFormFieldOptions)
        {
            if (json == null)
            {
                return null;
            }

            // The flags are inverted between layers: ignoreFormFieldOptions true here picks
            // FormField.FromJsonIgnoringOptions, which calls FormField's private FromJson with
            // includeOptions false.
            Func<JToken, FormField> fromJsonMethod = ignoreFormFieldOptions ? new Func<JToken, FormField>(FormField.FromJsonIgnoringOptions) : new Func<JToken, FormField>(FormField.FromJson);

            IReadOnlyList<FormField> fields = json.ParseArrayOf<FormField>(Fields.FormFields, fromJsonMethod);
            IReadOnlyList<FormButton> buttons = json.ParseArrayOf<FormButton>(Fields.FormButtons, FormButton.FromJson);

            // If either list comes back null, the whole form is null rather than partly filled.
            if (fields == null || buttons == null)
            {
                return null;
            }

            return new Form(id, json.Value<string>(Fields.Title), json.Value<string>(Fields.PostUrl), fields, buttons);
        }
    }


    public class FormField
    {
        public FormField(
            string parameterId,
            EFormFieldType type,
            string title,
            string description,
            string prefillValue,
            bool isRequired,
            IReadOnlyDictionary<string, string> options)
        {
            this.ParameterId = parameterId;
            this.Type = type;
            this.Title = title;
            this.Description = description;
            this.PrefillValue = prefillValue;
            this.Required = isRequired;
            this.Options = options;
        }

        public string ParameterId { get; }
        public EFormFieldType Type { get; }
        public string Title { get; }
        public string Description { get; }
        public string PrefillValue { get; }
        public bool Required { get; }
        public IReadOnlyDictionary<string, string> Options { get; }

        public static FormField FromJson(JToken json)
        {
            return FormField.FromJson(json, true);
        }

        public static FormField FromJsonIgnoringOptions(JToken json)
        {
            return FormField.FromJson(json, false);
        }

        private static FormField FromJson(JToken json, bool includeOptions)
        {
            if (json == null)
            {
                return null;
            }

            // The id is read here without an IsValid check, because the parameter id can fall back
            // to the "name" field.
            AirableObjectId id = AirableObjectId.FromJson(json);
            EFormFieldType type = GetFieldType(json.Value<string>(Fields.Type));

            IReadOnlyDictionary<string, string> options = null;
            // When options are ignored, an empty dictionary stands in, so Options on a returned
            // field is never null.
            if (!includeOptions)
            {
                options = new Dictionary<string, string>();
            }
            else
            {
                options = json.ParseDictionaryOf<string>(Fields.Options, j => j.Value<string>());
            }
            // Only the parsing branch can yield null here, and a null options result rejects the
            // whole field.
            if (options == null)
            {
                return null;
            }

            // ParameterId is the id's item id, or the "name" field when that is null; a missing
            // "required" reads as false.
            return new FormField(
                    id.ItemId ?? json.Value<string>(@"name"),
                    type,
                    json.Value<string>(Fields.Title),
                    json.Value<string>(Fields.Description),
                    json.Value<string>(Fields.PrefillValue),
                    json.Value<bool>(Fields.Required),
                    options
                );
        }

        static EFormFieldType GetFieldType(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return EFormFieldType.Unknown;
            }

            // Lower-casing makes the match case-insensitive: "Select" maps to Select, while an
            // unlisted value such as "checkbox" maps to Unknown.
            string lookupValue = value.ToLower();

            if (!kFormFieldTypeLookup.TryGetValue(lookupValue, out var t))
            {
                return EFormFieldType.Unknown;
            }

            return t;
        }

        /// <summary>
        /// Covers only four field types; any other type string maps to Unknown.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, EFormFieldType> kFormFieldTypeLookup = new Dictionary<string, EFormFieldType>()
        {
            { "text", EFormFieldType.Text },
            { "password", EFormFieldType.Password },
            { "hidden", EFormFieldType.Hidden },
            { "select", EFormFieldType.Select }
        };

        /// <summary>
        /// JSON keys for a form field; the "name" fallback key is written inline in FromJson.
        /// </summary>
        private static class Fields
        {
            public const string Type = @"type";
            public const string Title = @"title";
            public const string Description = @"description";
            public const string PrefillValue = @"value";
            public const string Required = @"required";
            public const string Options = @"options";
        }
    }
}
