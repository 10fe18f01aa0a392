/*
 * Describes an album with its title, link, release date, track count, images, artist, actions and
 * an optional collection of tracks. FromJson reads each field and parses the nested artist, tracks
 * and actions through their own factories. The constructor then links every track back to this
 * album. Directory can replace the artist later when the album is listed under an artist
 * directory, which is why Artist is settable.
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
    public class Album : AirableObject, IBrowsableAirableObject
    {
        public const string kTypeString = @"album";

        private static class Fields
        {
            public const string Title = @"title";
            public const string Url = @"url";
            public const string Images = @"images";
            public const string Tracks = @"content";
            public const string Artist = @"artist";
            public const string Actions = @"actions";
            public const string ReleaseDate = "release";
            public const string NumberOfTracks = "size";
        }

        public Album(
            AirableObjectId id,
            string title,
            string url,
            DateTime? releaseDate,
            int numberOfTracks,
            IReadOnlyList<Image> images,
            Artist artist,
            AirableObjectCollection tracks,
            ActionCollection actions)
            : base(id)
        {
            this.Title = title;
            this.Url = url;
            this.Images = images;
            this.Artist = artist;
            this.Actions = actions;
            this.ReleaseDate = releaseDate;
            // A negative size is clamped to 0, so the cast to uint cannot wrap; for example, -1
            // becomes 0 and 12 stays 12.
            this.NumberOfTracks = numberOfTracks >= 0 ? (uint)numberOfTracks : 0;

            // Each track gets a back-reference to this album; the cast requires every entry to be
            // a Track.
            foreach (IAirableObject track in tracks?.Entries ?? Enumerable.Empty<IAirableObject>())
            {
                Do.DebugAssert(track.ItemType == Track.kTypeString, $"Expected tracks but instead got '{track.ItemType}'");
                ((Track)track).Album = this;
            }

            this.Tracks = tracks;
        }

        #region Album properties

        public string Title { get; }

        public string Url { get; }

        public DateTime? ReleaseDate { get; }

        public uint NumberOfTracks { get; }

        public IReadOnlyList<Image> Images { get; }

        public Artist Artist { get; set; }

        public AirableObjectCollection Tracks { get; }

        public ActionCollection Actions { get; }
        #endregion

        #region IBrowsableAirableObject properties

        /// <summary>
        /// Browsing an album yields its tracks collection, which may be null.
        /// </summary>
        public AirableObjectCollection BrowseContent
        {
            get
            {
                return Tracks;
            }
        }

        #endregion

        /// <summary>
        /// Parses the id from the same object and returns null if it isn't valid, before reading
        /// any fields.
        /// </summary>
        public static Album FromJson(JToken json, IAirableObjectDeserializer objectDeserializer)
        {
            AirableObjectId id = AirableObjectId.FromJson(json);
            if (!id.IsValid)
            {
                return null;
            }

            return Album.FromJson(id, json, objectDeserializer);
        }

        public static Album FromJson(AirableObjectId id, JToken json, IAirableObjectDeserializer objectDeserializer)
        {
            if (json == null)
            {
                return null;
            }

            string title = json.Value<string>(Fields.Title);
            string url = json.Value<string>(Fields.Url);
            // The release date comes from a string field through ParseApiDateTime, hence it is
            // nullable.
            DateTime? releaseDate = json.Value<string>(Fields.ReleaseDate).ParseApiDateTime();
            // A missing "size" reads as 0.
            int numberOfTracks = json.Value<int>(Fields.NumberOfTracks);
            IReadOnlyList<Image> images = json.ParseArrayOf<Image>(Fields.Images, Image.FromJson);
            // The embedded artist is parsed on its own, so it also needs a valid id or it is null.
            Artist artist = Artist.FromJson(json[Fields.Artist], objectDeserializer);
            AirableObjectCollection tracks = AirableObjectCollection.FromJson(json[Fields.Tracks], objectDeserializer);
            ActionCollection actions = ActionCollection.FromJson(json[Fields.Actions]);

            return new Album(id, title, url, releaseDate, numberOfTracks, images, artist, tracks, actions);
        }
    }
}
