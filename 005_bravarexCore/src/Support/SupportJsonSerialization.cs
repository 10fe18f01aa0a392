/*
 * Wraps Newtonsoft.Json serialization so every call uses the same fixed set of custom converters.
 * Serialize and Deserialize call JsonConvert with the shared kConverters array, and the converters
 * are each constructed once when the class is initialized.
 */
using System;

using CyreTro.Os.App;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

using bravarex.Core.Support.Store;
using bravarex.Core.Navigation.Store;

namespace bravarex.Core.Support {
    static class SupportJsonSerialization {
        /// <summary>
        /// The flag maps true to Formatting.Indented and false to Formatting.None.
        /// </summary>
        public static string Serialize(object obj, Boolean indent = false) {
            return Serialize(obj, indent ? Formatting.Indented : Formatting.None);
        }
            
        public static string Serialize(object obj, Formatting formatting) {
            return JsonConvert.SerializeObject(obj, formatting, kConverters);
        }
            
        public static T Deserialize<T>(string json) {
            return JsonConvert.DeserializeObject<T>(json, kConverters);
        }
            
        public static object Deserialize(string json, Type type) {
            return JsonConvert.DeserializeObject(json, type, kConverters);
        }

        static private readonly JsonConverter kTagConverter = new TagJsonConverter();
        /// <summary>
        /// Writes enum values as camel-cased strings; the true argument lets reading also accept
        /// integer values.
        /// </summary>
        static private readonly JsonConverter kEnumConverter = new StringEnumConverter(new CamelCaseNamingStrategy(), true);
        static private readonly JsonConverter kAppStateConverter = new AppStateJsonConverter();
        static private readonly JsonConverter kNavigationActionConverter = new NavigationActionConverter();
        static private readonly JsonConverter kMediaDatumConverter = new MediaDatumJsonConverter(new TagManager());
        static private readonly JsonConverter kPresetConverter = new PresetJsonConverter();
        
        /// <summary>
        /// Declared after the individual converter fields because static field initializers run in
        /// textual order; placed earlier, the array would hold nulls.
        /// </summary>
        static public readonly JsonConverter[] kConverters = {
            kTagConverter, kEnumConverter, kNavigationActionConverter, kMediaDatumConverter, kPresetConverter, kAppStateConverter
        };
    }
}
