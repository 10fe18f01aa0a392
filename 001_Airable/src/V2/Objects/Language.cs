/*
 * Represents a browsable language entry with a title, URL, an ISO code from the "iso" field, and
 * nested content. The nested content is parsed through the supplied deserializer and exposed as
 * BrowseContent.
 */
using Newtonsoft.Json.Linq;

namespace Airable.V2.Objects
{
    public class Language : AirableObject, IBrowsableAirableObject
    {
        new private static class Fields
        {
            public const string Title = "title";
            public const string Url = "url";
            public const string ISO = "iso";
            public const string Content = "content";
        }

        public const string kTypeString = "language";

        public Language(AirableObjectId id, string title, string url,
            string isoCode, AirableObjectCollection browseItems)
            : base(id)
        {
            Title = title;
            Url = url;
            ISOCode = isoCode;
            BrowseContent = browseItems;
        }

        public string Title { get; }
        public string Url { get; }
        public string ISOCode { get;  }

        public AirableObjectCollection BrowseContent { get; }

        /// <summary>
        /// Only null JSON gives null; the id is used unchecked, and missing fields simply become
        /// null.
        /// </summary>
        public static Language FromJson(AirableObjectId id, JToken json, IAirableObjectDeserializer objectDeserializer)
        {
            if (json == null)
            {
                return null;
            }

           
            // A missing "content" field is handed to AirableObjectCollection as null.
            var content = AirableObjectCollection.FromJson(json[Fields.Content], objectDeserializer);
            var x = new Language(id, json.Value<string>(Fields.Title), json.Value<string>(Fields.Url),
                                 json.Value<string>(Fields.ISO), content);
            return x;
        }
    }
}
