/*
 * Describes a browsable folder with a title, link, images, a list of strings from "contains", a
 * context object and child content. FromJson parses the context through the deserializer's
 * LoadFromJson and the content through AirableObjectCollection. When that context is an Artist,
 * the constructor sets it as the Artist of every Album and Track among the direct entries.
 */
using Airable.V2.Json.Newtonsoft;
using Airable.V2;

using CyreTro.Os.App;

using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Airable.V2.Objects
{
    public class Directory : AirableObject, IBrowsableAirableObject
    {
        public const string kTypeString = @"directory";

        private static class Fields
        {
            public const string Title = @"title";
            public const string Url = @"url";
            public const string Images = @"images";
            public const string Contains = @"contains";
            public const string Content = @"content";
            public const string Context = @"context";
        }

        public Directory(AirableObjectId id, string title, string url, IAirableObject context, IReadOnlyList<Image> images, IReadOnlyList<string> contains, AirableObjectCollection content)
            : base(id)
        {
            this.Title = title;
            this.Url = url;
            this.Context = context;
            this.Images = images;
            this.Contains = contains;
            this.BrowseContent = content;

            // Only direct entries are updated, and only in the constructor. Assigning Context
            // afterwards, as the Artist constructor does, leaves albums and tracks unchanged.
            if (this.Context != null && context.ItemType == Artist.kTypeString)
            {
                Artist artist = (Artist)Context;

                foreach(IAirableObject browseObject in this.BrowseContent?.Entries ?? Array.Empty<IAirableObject>())
                {
                    if (browseObject.ItemType == Album.kTypeString)
                    {
                        ((Album)browseObject).Artist = artist;
                    }
                    else if (browseObject.ItemType == Track.kTypeString)
                    {
                        ((Track)browseObject).Artist = artist;
                    }
                }
            }
        }
        #region Directory properties

        public string Title { get; }

        public string Url { get; }

        /// <summary>
        /// Settable so an enclosing Artist can attach itself after this directory has been built.
        /// </summary>
        public IAirableObject Context { get; set; }

        public IReadOnlyList<Image> Images { get; }

        public IReadOnlyList<string> Contains { get; }

        #endregion

        #region IBrowsableAirableObject properties

        public AirableObjectCollection BrowseContent { get; }

        #endregion

        public static Directory FromJson(AirableObjectId id, JToken json, IAirableObjectDeserializer objectDeserializer)
        {
            if (json == null)
            {
                return null;
            }

            string title = json.Value<string>(Fields.Title);
            string url = json.Value<string>(Fields.Url);
            // The context token goes through the abstract LoadFromJson, so any type the concrete
            // deserializer supports can appear here.
            IAirableObject context = objectDeserializer.LoadFromJson(json[Fields.Context]);
            IReadOnlyList<Image> images = json.ParseArrayOf<Image>(Fields.Images, Image.FromJson);
            // Each "contains" element is read as a plain string.
            IReadOnlyList<string> contains = json.ParseArrayOf<string>(Fields.Contains, j => j.Value<string>());
            AirableObjectCollection content = AirableObjectCollection.FromJson(json[Fields.Content], objectDeserializer);

            return new Directory(id, title, url, context, images, contains, content);
        }
    }
}
