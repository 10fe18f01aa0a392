/*
 * Represents a program item with a title, URL, images and a plain list of actions. It also
 * records, as HasFixedNumberOfSkips, whether a "skip" field is present.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Airable.V2.Objects
{
    public class Program : AirableObject
    {
        private static class Fields
        {
            public const string Title = "title";

            public const string Images = "images";

            public const string Url = "url";

            public const string Actions = "actions";

            public const string Skip = "skip";
        }

        public const string kTypeString = "program";

        public Program(AirableObjectId id, string title, string url, bool hasFixedNumberOfSkips, 
            IReadOnlyList<Image> images, IReadOnlyList<Action> actions) : base(id)
		{
            Title = title;
            Url = url;
            HasFixedNumberOfSkips = hasFixedNumberOfSkips;
            Images = images;
            Actions = actions;
        }

        public string Title { get; }
        public string Url { get; }
        public bool HasFixedNumberOfSkips { get; }
        public IReadOnlyList<Image> Images { get; }
        public IReadOnlyList<Action> Actions { get; }

        public static Program FromJson(AirableObjectId id, JToken json)
        {
            if (json == null)
            {
                return null;
            }

            // Only the key's presence counts and its value is never read, so any "skip" value,
            // even JSON null or false, sets the flag.
            bool hasFixedSkips = json[Fields.Skip] != null;

            // Actions are parsed one by one with Action.FromJson, not as an ActionCollection as in
            // Playlist and Track.
            return new Program(
                id,
                json.Value<string>(Fields.Title), json.Value<string>(Fields.Url),
                hasFixedSkips,
                json.ParseArrayOf( Fields.Images, Image.FromJson ),
                json.ParseArrayOf(Fields.Actions, Airable.V2.Objects.Action.FromJson));
        }
    }
}
