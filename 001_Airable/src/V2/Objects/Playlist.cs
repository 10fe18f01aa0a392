/*
 * Represents a browsable playlist: title, URL, images, the "contains" strings, actions and its
 * tracks. Tracks are read from the "content" field through the supplied deserializer and are also
 * exposed as BrowseContent, so browse code and track code see the same collection. The track count
 * comes from "size" and is kept as an unsigned value.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Airable.V2.Objects
{
    public class Playlist : AirableObject, IBrowsableAirableObject
    {
        new private static class Fields
        {
            public const string Title = "title";
            public const string Url = "url";
            public const string Images = "images";
            public const string Tracks = "content";
            public const string Actions = "actions";
            public const string Contains = "contains";
            public const string NumberOfTracks = "size";
        }

        public const string kTypeString = "playlist";

        public Playlist( AirableObjectId id, string title, string url,
                         int numberOfTracks,
                         IReadOnlyList<Image> images, IReadOnlyList<string> contains,
                         AirableObjectCollection tracks, ActionCollection actions )
            : base( id )
        {
            Title = title;
            Url = url;
            Images = images;
            Tracks = tracks;
            Actions = actions;
            Contains = contains;
            // Negative sizes are clamped: -3 becomes 0 while 12 stays 12, so the cast to uint
            // cannot wrap to a huge count.
            NumberOfTracks = (uint) (numberOfTracks >= 0 ? numberOfTracks : 0);
        }

        public string Title { get; }
        public string Url { get;  }
        public uint NumberOfTracks { get;  }
        public IReadOnlyList<Image> Images { get; }
        public IReadOnlyList<string> Contains { get; }
        public AirableObjectCollection Tracks { get; }
        public ActionCollection Actions { get; }

        public AirableObjectCollection BrowseContent
        {
            get { return Tracks; }
        }

        public static Playlist FromJson(AirableObjectId id, JToken json, IAirableObjectDeserializer objectDeserializer)
        {
            if (json == null)
            {
                return null;
            }

            // A missing "size" reads as 0 through Newtonsoft's default conversion, so an absent
            // count and an empty playlist look the same.
            return new Playlist(
                id,
                json.Value<string>(Fields.Title), json.Value<string>(Fields.Url),
                json.Value<int>(Fields.NumberOfTracks),
                json.ParseArrayOf(Fields.Images, Image.FromJson),
                json.ParseArrayOf(Fields.Contains, j => j.Value<string>()),
                AirableObjectCollection.FromJson(json[Fields.Tracks], objectDeserializer),
                ActionCollection.FromJson(json[Fields.Actions]));
        }
    }
}
