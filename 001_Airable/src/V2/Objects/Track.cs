/*
 * Represents a playable track with a title, URL, images, streams, album, artist, duration and
 * actions. Album and artist are parsed through the supplied deserializer, and streams through
 * Stream.FromJson. Unlike the other properties, Album and Artist can be replaced after
 * construction.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Airable.V2.Objects
{
    public class Track : AirableObject
    {
        new private static class Fields
        {
            public const string Title = "title";
            public const string Url = "url";
            public const string Images = "images";
            public const string Duration = "duration";
            public const string Album = "album";
            public const string Artist = "artist";
            public const string Actions = "actions";
            public const string Streams = "streams";
        }

        public const string kTypeString = "track";

        public Track( AirableObjectId id, string title, string url,
                       IReadOnlyList<Image> images,
                       IReadOnlyList<Stream> streams,
                      Album album, Artist artist,
                       uint duration,
                      ActionCollection actions )
            : base( id )
        {
            Title = title;
            Url = url;
            Images = images;
            Streams = streams;
            Album = album;
            Artist = artist;
            Duration = duration;
            Actions = actions;
        }

        public string Title { get; }
        public string Url { get; }
        public IReadOnlyList<Image> Images { get; }
        public IReadOnlyList<Stream> Streams { get; }
        public uint Duration { get;  }
        public Album Album { get; set; }
        public Artist Artist { get; set; }
        public ActionCollection Actions { get;  }

        /// <summary>
        /// Null JSON gives null; otherwise a Track is always built, with the id unchecked and
        /// missing fields leaving null properties.
        /// </summary>
        public static Track FromJson(AirableObjectId id, JToken json, IAirableObjectDeserializer objectDeserializer)
        {
            if (json == null)
            {
                return null;
            }

            // A missing "duration" reads as 0 through Newtonsoft's default conversion, so 0 cannot
            // be told apart from an absent duration.
            return new Track(
                id,
                json.Value<string>(Fields.Title), 
                json.Value<string>(Fields.Url),
                json.ParseArrayOf(Fields.Images, Image.FromJson),
                json.ParseArrayOf(Fields.Streams, Stream.FromJson ),
                Airable.V2.Objects.Album.FromJson(json[Fields.Album], objectDeserializer),
                Artist.FromJson(json[Fields.Artist], objectDeserializer),
                json.Value<uint>(Fields.Duration),
                ActionCollection.FromJson(json[Fields.Actions]));
        }
    }
}
