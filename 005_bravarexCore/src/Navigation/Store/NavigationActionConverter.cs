/*
 * Reads JSON into the concrete NavigationAction subtype named by the object's ActionType field,
 * for Newtonsoft.Json to use when deserializing NavigationAction values. ReadJson loads the token
 * as a JObject, maps ActionType to one of eight subtypes and lets the serializer fill that
 * subtype. Writing is disabled, so serialization takes the default path.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace bravarex.Core.Navigation.Store
{
    internal class NavigationActionConverter : JsonConverter
    {
        /// <summary>
        /// Returning false makes Json.NET skip WriteJson and serialize NavigationAction values
        /// normally.
        /// </summary>
        public override bool CanWrite
        {
            get { return false; }
        }

        public override bool CanConvert(Type objectType)
        {
            // Only the exact base type matches, so the subtype ToObject calls below do not
            // re-enter this converter.
            return objectType == typeof(NavigationAction);
        }

        public override object ReadJson(
            JsonReader reader,
            Type objectType,
            object existingValue,
            JsonSerializer serializer
        )
        {
            JObject jObject = null;
            // A token that cannot load as an object yields null instead of an exception.
            try
            {
                jObject = JObject.Load(reader);
            }
            catch
            {
                return null;
            }

            if (jObject is null)
            {
                return null;
            }

            // ActionType is converted to the enum from its JSON value, such as a name or a number.
            var actionType = jObject["ActionType"].ToObject<ENavigationActionType>();
            switch (actionType)
            {
                case ENavigationActionType.ChangeAppTab:
                    // Passing the serializer keeps its settings and converters for the subtype's
                    // members.
                    return jObject.ToObject<ChangeAppTab>(serializer);

                case ENavigationActionType.NavigateTo:
                    return jObject.ToObject<NavigateTo>(serializer);

                case ENavigationActionType.NavigateIntoRoute:
                    return jObject.ToObject<NavigateInto>(serializer);

                case ENavigationActionType.NavigateMetadata:
                    return jObject.ToObject<NavigateMetadata>(serializer);

                case ENavigationActionType.NavigateBack:
                    return jObject.ToObject<NavigateBack>(serializer);

                case ENavigationActionType.NavigateRoot:
                    return jObject.ToObject<NavigateRoot>(serializer);

                case ENavigationActionType.NavigateMore:
                    return jObject.ToObject<NavigateMore>(serializer);

                case ENavigationActionType.ClearOpenActions:
                    return jObject.ToObject<NavigateClearOpenActions>(serializer);

                // Any action type not listed above deserializes to null.
                default:
                    return null;
            }
        }

        public override void WriteJson(
            JsonWriter writer,
            object value,
            JsonSerializer serializer
        )
        {
            throw new NotImplementedException(
                "This should never be called as 'CanWrite' returns false"
            );
        }
    }
}
