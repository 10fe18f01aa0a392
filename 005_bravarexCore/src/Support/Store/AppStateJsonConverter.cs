/*
 * Deserializes stored app state of any schema version and returns it migrated to the current
 * version. Json.NET picks this converter for IAppState targets other than the versioned classes.
 * ReadJson loads the raw object, chooses a versioned class from its Version field, deserializes
 * into that class and passes the result to the migration step. Writing is switched off, so state
 * is serialized by the serializer's normal path.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using bravarex.Core.Support.Store.Migration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
// ReSharper disable PatternIsPropertyPattern

namespace bravarex.Core.Support.Store
{
    internal class AppStateJsonConverter : JsonConverter
    {
        /// <summary>
        /// Target version passed to MigrateTo, so callers get a state migrated to version 5
        /// whatever version was stored.
        /// </summary>
        public const uint kExpectedStateVersion = 5;
        
        private readonly IStateMigration stateMigration = new StateMigration();

        private readonly HashSet<Type> serializableStateTypes = new HashSet<Type>
        {
            typeof(AppStateV1),
            typeof(AppStateV2),
            typeof(AppStateV3),
            typeof(AppStateV4),
            typeof(AppStateV5),
        };

        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            // Excluding the versioned classes lets ReadJson call ToObject with the same serializer
            // without this converter being chosen again for them and looping back into ReadJson.
            if (serializableStateTypes.Contains(objectType)) return false;
            return typeof(IAppState).GetTypeInfo().IsAssignableFrom(objectType.GetTypeInfo());
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // CanWrite is disabled so this code path should never be called.
            throw new NotSupportedException("CanWrite is false. This should never be called.");
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            var jObject = JObject.Load(reader);

            IAppState loadedState = null;
            
            // Any value other than 1 to 4 falls to the default branch, so a stored Version of 5,
            // or a later one such as 7, is read as AppStateV5.
            var foundVersion = jObject["Version"].Value<uint>();
            switch (foundVersion)
            {
                case 1:
                    loadedState = jObject.ToObject<AppStateV1>(serializer);
                    break;
                case 2:
                    loadedState = jObject.ToObject<AppStateV2>(serializer);
                    break;
                case 3:
                    loadedState = jObject.ToObject<AppStateV3>(serializer);
                    break;
                case 4:
                    loadedState = jObject.ToObject<AppStateV4>(serializer);
                    break;
                default:
                    loadedState = jObject.ToObject<AppStateV5>(serializer);
                    break;
            }
            
            return stateMigration.MigrateTo(kExpectedStateVersion, loadedState);
        }
    }    
}
