// Builds V1 objects from the JSON the V1 API answers with.
using Airable.V1.Objects;
using Newtonsoft.Json.Linq;

namespace Airable.V1
{
    /// <summary>
    /// Turns one JSON token into a V1 object by reading the type from its "id" array.
    /// </summary>
    public class AirableObjectDeserializerV1 : IAirableObjectDeserializer
    {
        public IAirableObject LoadFromJson(JToken json)
        {
            // A token that is not an object, or has no "id" array, gets the Empty id, which fails
            // IsValid; a nested "place" or "language" that is missing therefore gives null instead
            // of throwing.
            var id = AirableObjectId.FromJson(json);
            if (!id.IsValid)
            {
                return null;
            }

            // The second id entry picks the class, e.g. ["svc", "radio", "123"] gives a Radio.
            // "action" goes through Action.FromJson, which reads the id again. Any other type
            // gives null, which ParseArrayOfAirableObjects leaves out of a list.
            switch (id.ItemType)
            {
                case "accesstoken": return new AccessToken(id, json);
                case "action": return Commands.Action.FromJson(json);
                case "directory": return new Directory(id, json, this);
                case "error": return new Error(id, json);
                case "filter": return new Filter(id, json, this);
                case "language": return new Language(id, json, this);
                case "listing": return new Listing(id, json, this);
                case "message": return new Message(id, json);
                case "place": return new Place(id, json, this);
                case "radio": return new Radio(id, json, this);
                default: return null;
            }
        }
    }
}
