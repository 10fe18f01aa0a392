/*
 * Describes a filter entry with a title, a link and an optional collection of browsable items
 * parsed through the given deserializer. Unlike Album or Artist, it sets no back-references on its
 * items.
 */
using Airable.V2;

using Newtonsoft.Json.Linq;


namespace Airable.V2.Objects
{
    public class Filter : AirableObject, IBrowsableAirableObject
    {
        public const string kTypeString = @"filter";

        private static class Fields
        {
            public const string Title = @"title";
            public const string Url = @"url";
            public const string Content = @"content";
        }

        public Filter(AirableObjectId id, string title, string url, AirableObjectCollection browseItems)
            : base(id)
        {
            this.Title = title;
            this.Url = url;
            this.BrowseContent = browseItems;
        }

        #region Filter properties

        public string Title { get; }

        public string Url { get; }

        #endregion

        #region IBrowsableAirableObject properties

        public AirableObjectCollection BrowseContent { get; }

        #endregion

        /// <summary>
        /// The caller supplies the id and no validity check is made here. A missing "content"
        /// leaves BrowseContent null, because the collection parser returns null for a null token.
        /// </summary>
        public static Filter FromJson(AirableObjectId id, JToken json, IAirableObjectDeserializer objectDeserializer)
        {
            if (json == null)
            {
                return null;
            }

            string title = json.Value<string>(Fields.Title);
            string url = json.Value<string>(Fields.Url);
            AirableObjectCollection browseItems = AirableObjectCollection.FromJson(json[Fields.Content], objectDeserializer);

            return new Filter(id, title, url, browseItems);
        }
    }
}
