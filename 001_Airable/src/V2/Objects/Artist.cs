/*
 * Describes an artist with a title, link, images, actions and browsable content. FromJson parses
 * the nested content and actions. The constructor then sets itself as Context on every Directory
 * among the content entries, so those directories can refer back to this artist.
 */
using Airable.V2.Json.Newtonsoft;
using Airable.V2;

using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;

namespace Airable.V2.Objects
{
    public class Artist : AirableObject, IBrowsableAirableObject
    {
        public const string kTypeString = @"artist";

        private static class Fields
        {
            public const string Title = @"title";
            public const string Url = @"url";
            public const string Images = @"images";
            public const string Content = @"content";
            public const string Actions = @"actions";
        }

        public Artist(AirableObjectId id, string title, string url, IReadOnlyList<Image> images, AirableObjectCollection browseItems, ActionCollection actions)
            : base(id)
        {
            this.Title = title;
            this.Url = url;
            this.Images = images;
            this.BrowseContent = browseItems;
            this.Actions = actions;

            // Only Directory entries get the back-reference; other entry types are left as they
            // are. Setting Context through the property does not rerun the loop in Directory's
            // constructor, so albums and tracks inside those directories are not linked to this
            // artist here.
            foreach (IAirableObject browseObject in this.BrowseContent?.Entries ?? Array.Empty<IAirableObject>())
            {
                if (browseObject.ItemType == Directory.kTypeString)
                {
                    ((Directory)browseObject).Context = this;
                }
            }
        }

        #region Artist properties

        public string Title { get; }

        public string Url { get; }

        public IReadOnlyList<Image> Images { get; }

        public ActionCollection Actions { get; }

        #endregion

        #region IBrowsableAirableObject properties

        public AirableObjectCollection BrowseContent { get; }

        #endregion

        /// <summary>
        /// Rejects JSON whose id is invalid; Album uses this overload for its embedded artist.
        /// </summary>
        public static Artist FromJson(JToken json, IAirableObjectDeserializer objectDeserializer)
        {
            AirableObjectId id = AirableObjectId.FromJson(json);
            if (!id.IsValid)
            {
                return null;
            }


            return Artist.FromJson(id, json, objectDeserializer);
        }

        public static Artist FromJson(AirableObjectId id, JToken json, IAirableObjectDeserializer objectDeserializer)
        {
            if (json == null)
            {
                return null;
            }

            string title = json.Value<string>(Fields.Title);
            string url = json.Value<string>(Fields.Url);
            IReadOnlyList<Image> images = json.ParseArrayOf<Image>(Fields.Images, Image.FromJson);
            // Content may be missing, leaving BrowseContent null; the constructor loop then
            // iterates an empty array.
            AirableObjectCollection browseItems = AirableObjectCollection.FromJson(json[Fields.Content], objectDeserializer);
            ActionCollection actions = ActionCollection.FromJson(json[Fields.Actions]);

            return new Artist(id, title, url, images, browseItems, actions);
        }
    }
}
