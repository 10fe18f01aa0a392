/*
 * Represents a browsable listing of nested items with a title, URL and images. Unlike the sibling
 * browse types, FromJson rejects listings whose id is invalid or whose images could not be parsed,
 * returning null for them. HasContents is a null-safe test for a listing with at least one entry.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Airable.V2.Objects
{
    public class Listing : AirableObject, IBrowsableAirableObject
    {
        new private static class Fields
        {
            public const string Title = "title";
            public const string Url = "url";
            public const string Images = "images";
            public const string Content = "content";
        }

        public const string kTypeString = "listing";

        public Listing(AirableObjectId id, string title, string url, IReadOnlyList<Image> images, AirableObjectCollection content)
            : base(id)
        {
            Title = title;
            Url = url;
            Images = images;
            BrowseContent = content;
        }

        public string Title { get; }
        public string Url { get;  }
        public IReadOnlyList<Image> Images { get; }

        public AirableObjectCollection BrowseContent { get; }

        public static Listing FromJson(AirableObjectId id, JToken json, IAirableObjectDeserializer objectDeserializer)
        {
            if (json == null)
            {
                return null;
            }

            IReadOnlyList<Image> images = json.ParseArrayOf(
                Fields.Images,
                Image.FromJson);

            var content = AirableObjectCollection.FromJson(json[Fields.Content], objectDeserializer);
            if (id.IsValid == false)
            {
                return null;
            }

            // A null image list makes the whole listing null, while an empty list is kept.
            if (images == null)
            {
                return null;
            }

            return new Listing( id,
                                json.Value<string>(Fields.Title), json.Value<string>(Fields.Url),
                                images, content);
        }

        /// <summary>
        /// Returns false for a null listing, missing content, missing entries or zero entries; for
        /// example, a listing with 3 entries gives true.
        /// </summary>
        public static bool HasContents(Listing listing)
        {
            return listing != null &&
                   listing.BrowseContent != null &&
                   listing.BrowseContent.Entries != null &&
                   listing.BrowseContent.Entries.Count > 0;
        }
    }
}
