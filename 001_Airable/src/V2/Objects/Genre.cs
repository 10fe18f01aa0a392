/*
 * Represents a browsable genre with a title, URL, images, actions and nested content. FromJson
 * reads the "content" field through the supplied deserializer, so child items are built by the
 * same rules as top-level ones, and exposes them as BrowseContent.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Airable.V2.Objects
{
    public class Genre : AirableObject, IBrowsableAirableObject
    {
        new private static class Fields
        {
            public const string Title = "title";
            public const string Url = "url";
            public const string Images = "images";
            public const string Content = "content";
            public const string Actions = "actions";
        }

        public const string kTypeString = "genre";

        public Genre(AirableObjectId id, string title, string url, 
            IReadOnlyList<Image> images, AirableObjectCollection browseItems, ActionCollection actions)
            : base(id)
        {
            Title = title;
            Url = url;
            Images = images;
            BrowseContent = browseItems;
            Actions = actions;
        }

        public string Title { get; }
        public string Url { get; }
        public IReadOnlyList<Image> Images { get; }
        public ActionCollection Actions { get; }

        public AirableObjectCollection BrowseContent { get; }

        /// <summary>
        /// Only null JSON yields null; missing fields become null properties, and the id is used as
        /// given without a validity check.
        /// </summary>
        public static Genre FromJson(AirableObjectId id, JToken json, IAirableObjectDeserializer objectDeserializer)
        {
            if (json == null)
            {
                return null;
            }

            // The deserializer is passed on so that nested entries can be any object type it
            // knows.
            var content = AirableObjectCollection.FromJson(json[Fields.Content], objectDeserializer);
            var x = new Genre(id, json.Value<string>(Fields.Title), json.Value<string>(Fields.Url),
                            json.ParseArrayOf(Fields.Images, Image.FromJson),
                            content,
                            ActionCollection.FromJson(json[Fields.Actions]));

            return x;
        }
    }
}
