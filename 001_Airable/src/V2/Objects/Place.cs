/*
 * Represents a browsable place with a title, URL, a free-form place type from the "type" field,
 * and nested content parsed through the supplied deserializer.
 */
using Newtonsoft.Json.Linq;

namespace Airable.V2.Objects
{
    public class Place : AirableObject, IBrowsableAirableObject
    {
        new private static class Fields
        {
            public const string Title = "title";
            public const string Url = "url";
            public const string Type = "type";
            public const string Content = "content";
        }

        public const string kTypeString = "place";

        public Place(AirableObjectId id, string title, string url, 
            string placeType,
            AirableObjectCollection browseItems)
            : base(id)
        {
            Title = title;
            Url = url;
            PlaceType = placeType;
            BrowseContent = browseItems;
        }
        public string Title { get; }
        public string Url { get; }

        public string PlaceType { get; }

        public AirableObjectCollection BrowseContent { get; }

        /// <summary>
        /// Null JSON gives null; otherwise a Place is always built, with missing fields left null
        /// and the id used without a validity check.
        /// </summary>
        public static Place FromJson(AirableObjectId id, JToken json, IAirableObjectDeserializer objectDeserializer)
        {
            if (json == null)
            {
                return null;
            }
            
            // Content goes through the caller's deserializer, so nested items use the same type
            // mapping as the top level.
            var content = AirableObjectCollection.FromJson(json[Fields.Content], objectDeserializer);
            var x = new Place(id, json.Value<string>(Fields.Title), json.Value<string>(Fields.Url),
                            json.Value<string>(Fields.Type),
                            content );
            return x;
        }
    }
}
