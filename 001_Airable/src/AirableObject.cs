// The identity every catalogue object carries, and the base class of the objects.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Airable
{
    /// <summary>
    /// The "id" array of an object: service, item type and item id, e.g. ["deezer", "album", "302127"].
    /// </summary>
    public class AirableObjectId
    {
        public static readonly AirableObjectId Empty = new AirableObjectId(null, null, null);

        public AirableObjectId(string serviceId, string itemType, string itemId)
        {
            ServiceId = serviceId;
            ItemType = itemType;
            ItemId = itemId;
        }

        public string ServiceId { get; }
        public string ItemType { get; }
        public string ItemId { get; }

        /// <summary>
        /// An id needs a service and a type; the item id may be missing.
        /// </summary>
        public bool IsValid => !string.IsNullOrEmpty(ServiceId) && !string.IsNullOrEmpty(ItemType);

        public static AirableObjectId FromJson(JToken json)
        {
            var parts = (json as JObject)?["id"] as JArray;
            if (parts == null)
            {
                return Empty;
            }

            var values = parts.Select(p => p.Type == JTokenType.String ? (string)p : null).ToArray();
            return new AirableObjectId(values.ElementAtOrDefault(0), values.ElementAtOrDefault(1), values.ElementAtOrDefault(2));
        }
    }

    public class AirableObject : IAirableObject
    {
        public AirableObject(AirableObjectId id)
        {
            Id = id ?? AirableObjectId.Empty;
        }

        public AirableObjectId Id { get; }
        public string ServiceId => Id.ServiceId;
        public string ItemType => Id.ItemType;
        public string ItemId => Id.ItemId;
    }
}
