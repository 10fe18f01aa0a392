/*
 * Parses V2 Deezer service JSON into read-only objects: the service with its account, search form,
 * message and root browse tree, plus episode, mix, podcast, playlist form and playlist action
 * response items. Each FromJson returns null for a null token and otherwise reads fields by name,
 * so string fields absent from the JSON come back null. Nested content collections go to
 * AirableObjectCollection.FromJson with the caller's IAirableObjectDeserializer, which parses
 * their items. DeezerService wraps a common Service parse, forwards its identity and text fields,
 * and returns null when that parse does.
 */
using Newtonsoft.Json.Linq;
using Airable.V2.Objects;

namespace Airable.V2.Deezer.Objects
{
    public class DeezerService : IAirableObject
    {
        private static class Fields
        {
            public const string Account = "account";
            public const string Search = "search";
            public const string Contents = "content";
            public const string Message = "message";
        }

        /// <summary>
        /// Reuses Service's type string; DeezerService is a fuller parse of the same item type.
        /// </summary>
        public const string kTypeString = Service.kTypeString;

        /// <summary>
        /// Source of the id, type, name, URL, caption, description and authentication properties
        /// below, which all forward to it.
        /// </summary>
        private readonly Service serviceCommon;

        public DeezerService(Service serviceCommon, Message message, Account account, Form searchForm, AirableObjectCollection rootBrowseTree)
        {
            this.serviceCommon = serviceCommon;
            this.Account = account;
            this.SearchForm = searchForm;
            this.RootBrowseTree = rootBrowseTree;
            this.Message = message;
        }

        public string ItemId => serviceCommon.ItemId;
        public string ItemType => serviceCommon.ItemType;

        public string ServiceId => serviceCommon.ServiceId;
        public string ServiceName => serviceCommon.ServiceName;

        public string AirableUrl => serviceCommon.AirableUrl;
        public string Caption => serviceCommon.Caption;
        public string Description => serviceCommon.Description;

        public ServiceAuthentication Authentication => serviceCommon.Authentication;
        public Account Account { get; }

        public Form SearchForm { get; }
        public Message Message { get; }
        public AirableObjectCollection RootBrowseTree { get; }

        /// <summary>
        /// Returns null when json is null or Service.FromJson yields null; otherwise account,
        /// search form, message and root browse tree are each parsed from their own key of the same
        /// token and passed to the constructor.
        /// </summary>
        public static DeezerService FromJson(AirableObjectId id, JToken json, IAirableObjectDeserializer objectDeserializer)
        {
            if (json == null)
            {
                return null;
            }

            var serviceCommon = Service.FromJson(id, json);

            if (serviceCommon == null)
            {
                return null;
            }

            var account = Account.FromJson(json[Fields.Account]);
            var searchForm = Form.FromJsonIgnoringOptions(json[Fields.Search]);
            var message = Message.FromJson(json[Fields.Message]);

            var rootBrowseTree = AirableObjectCollection.FromJson(
                json[Fields.Contents],
                objectDeserializer);

            var service = new DeezerService(serviceCommon, message, account, searchForm, rootBrowseTree);
            
            return service;
        }
    }

    public class Account
    {
        private static class Fields
        {
            /// <summary>
            /// Title and Username hold the same key: the title is read from the account object, the
            /// username from the nested "user" object.
            /// </summary>
            public const string Title = @"title";

            public const string User = "user";
            public const string Username = @"title";
        }

        public Account(string title, string username)
        {
            this.Title = title;
            this.Username = username;
        }

        public string Title { get; }
        public string Username { get; }

        public static Account FromJson(JToken json)
        {
            if (json == null)
            {
                return null;
            }

            var title = json.Value<string>(Fields.Title);
            // The username is null when the account object has no "user" object.
            var username = (json[Fields.User] as JObject)?.Value<string>(Fields.Username);

            return new Account(title, username);
        }
    }

    public class Episode : AirableObject
    {
        public const string kTypeString = @"episode";

        private static class Fields
        {
            public const string Title = @"title";
            public const string Url = @"url";
            public const string Images = @"images";
            public const string ReleaseDate = @"released";
            public const string Duration = @"duration";
        }

        public Episode(AirableObjectId id, string title, string url, System.Collections.Generic.IReadOnlyList<Image> images, System.DateTime? releaseDate, uint duration)
            : base(id)
        {
            this.Title = title;
            this.Url = url;
            this.Images = images;
            this.ReleaseDate = releaseDate;
            this.Duration = duration;
        }

        public string Title { get; }
        public string Url { get; }
        public System.Collections.Generic.IReadOnlyList<Image> Images { get; }
        public System.DateTime? ReleaseDate { get; }
        public uint Duration { get; }

        public static Episode FromJson(AirableObjectId id, JToken json)
        {
            if (json == null)
            {
                return null;
            }

            // A missing or unparsable "released" value leaves ReleaseDate null instead of failing;
            // DateTime.TryParse here follows the current culture's date formats.
            System.DateTime? releaseDate = null;
            if (System.DateTime.TryParse(json.Value<string>(Fields.ReleaseDate), out var rd))
            {
                releaseDate = rd;
            }

            // A missing "duration" yields 0, since Value<uint> returns the default for an absent
            // key.
            var episode = new Episode(
                id,
                json.Value<string>(Fields.Title),
                json.Value<string>(Fields.Url),
                json.ParseArrayOf(Fields.Images, Image.FromJson),
                releaseDate,
                json.Value<uint>(Fields.Duration));

            return episode;
        }
    }

    public class Mix : AirableObject
    {
        public const string kTypeString = @"mix";

        private static class Fields
        {
            public const string Title = @"title";
            public const string Url = @"url";
            public const string Images = @"images";
        }

        public Mix(AirableObjectId id, string title, string url, System.Collections.Generic.IReadOnlyList<Image> images)
            : base(id)
        {
            this.Title = title;
            this.Url = url;
            this.Images = images;
        }

        public string Title { get; }
        public string Url { get; }
        public System.Collections.Generic.IReadOnlyList<Image> Images { get; }

        public static Mix FromJson(AirableObjectId id, JToken json)
        {
            if (json == null)
            {
                return null;
            }

            var mix = new Mix(
                id, 
                json.Value<string>(Fields.Title),
                json.Value<string>(Fields.Url),
                json.ParseArrayOf(Fields.Images, Image.FromJson));

            return mix;
        }
    }

    public class PlaylistActionResponse : AirableObject
    {
        /// <summary>
        /// Item id that identifies this response among other items.
        /// </summary>
        public const string kItemId = "playlist-insert";

        private static class Fields
        {
            public const string Status = "status";
            public const string Message = "message";
        }

        private const string kSuccessStatus = "success";

        public PlaylistActionResponse(AirableObjectId id, string status, Message message)
            : base(id)
        {
            this.Status = status;
            this.Message = message;
        }

        public string Status { get; }
        /// <summary>
        /// Exact, case-sensitive match against "success"; a missing status gives false.
        /// </summary>
        public bool WasSuccess => Status == kSuccessStatus;
        public Message Message { get; }

        public static PlaylistActionResponse FromJson(AirableObjectId itemId, JToken json)
        {
            if (json == null)
            {
                return null;
            }

            var item = new PlaylistActionResponse(
                itemId,
                json.Value<string>(Fields.Status),
                Message.FromJson(json[Fields.Message]));

            return item;
        }
    }

    public class PlaylistForm : AirableObject
    {
        /// <summary>
        /// Item id that identifies the playlist selection form.
        /// </summary>
        public const string kItemId = "playlist-selection";

        private static class Fields
        {
            public const string Title = @"title";
            public const string Url = @"url";
            public const string Description = @"description";

            public const string FormFields = @"fields";
        }

        internal PlaylistForm(AirableObjectId id, string title, string description, string url, FormField newPlaylistField, FormField existingPlaylistField, System.Collections.Generic.IReadOnlyList<PlaylistFormEntry> existingPlaylists)
            : base(id)
        {
            this.Title = title;
            this.Description = description;
            this.Url = url;

            this.NewPlaylistField = newPlaylistField;
            this.ExistingPlaylistField = existingPlaylistField;
            this.ExistingPlaylists = existingPlaylists;
        }

        public string Title { get; }
        public string Url { get; }
        public string Description { get; }

        public FormField NewPlaylistField { get; }
        public FormField ExistingPlaylistField { get; }
        public System.Collections.Generic.IReadOnlyList<PlaylistFormEntry> ExistingPlaylists { get; }

        public static PlaylistForm FromJson(AirableObjectId itemId, JToken json)
        {
            if (json == null)
            {
                return null;
            }

            var title = json.Value<string>(Fields.Title);
            var description = json.Value<string>(Fields.Description);
            var url = json.Value<string>(Fields.Url);

            // The "fields" array supplies the new-playlist field, the existing-playlist field and
            // the list of existing playlists in one pass.
            var fields = ParseFormFields(json[Fields.FormFields]);

            var form = new PlaylistForm(itemId, title, description, url, fields.NewPlaylist, fields.ExistingPlaylist, fields.ExistingPlaylists);

            return form;
        }

        /// <summary>
        /// Walks the fields array: the field named "title" becomes the new-playlist field and the
        /// one named "playlist" becomes the existing-playlist field plus its options. Other names
        /// are skipped, a later duplicate overwrites an earlier one, and a missing or non-array
        /// value gives two nulls and an empty list.
        /// </summary>
        private static (FormField NewPlaylist, FormField ExistingPlaylist, System.Collections.Generic.IReadOnlyList<PlaylistFormEntry> ExistingPlaylists) ParseFormFields(JToken json)
        {
            FormField newPlaylist = null;
            FormField existingPlaylist = null;
            System.Collections.Generic.IReadOnlyList<PlaylistFormEntry> existingPlaylists = System.Array.Empty<PlaylistFormEntry>();

            if (json == null || !(json is JArray jsonFields))
            {
                return (newPlaylist, existingPlaylist, existingPlaylists);
            }

            foreach (JToken fieldToken in jsonFields)
            {
                var fieldName = fieldToken.Value<string>("name");

                switch (fieldName)
                {
                    case "title":
                        newPlaylist = FormField.FromJsonIgnoringOptions(fieldToken);
                        break;
                    case "playlist":
                        existingPlaylist = FormField.FromJsonIgnoringOptions(fieldToken);
                        existingPlaylists = TryParsePlaylistList(fieldToken);
                        break;
                }
            }

            return (newPlaylist, existingPlaylist, existingPlaylists);
        }

        /// <summary>
        /// Turns each property of the field's "options" object into an entry whose id is the
        /// property name, so {"options":{"p1":{"title":"Mix"}}} yields one entry with Id "p1" and
        /// Title "Mix". Returns an empty list when the token is not an object or "options" is
        /// missing or not an object.
        /// </summary>
        private static System.Collections.Generic.IReadOnlyList<PlaylistFormEntry> TryParsePlaylistList(JToken json)
        {
            var playlists = new System.Collections.Generic.List<PlaylistFormEntry>();

            if (!(json is JObject playlistObject))
            {
                return playlists;
            }

            if (!playlistObject.ContainsKey("options"))
            {
                return playlists;
            }

            var optionsObject = playlistObject["options"] as JObject;

            if (optionsObject == null)
            {
                return playlists;
            }

            foreach (var property in optionsObject.Properties())
            {
                var entry = PlaylistFormEntry.FromJson(property.Name, property.Value);

                if (entry != null)
                {
                    playlists.Add(entry);
                }
            }

            return playlists;
        }
    }

    public class PlaylistFormEntry
    {
        private static class Fields
        {
            public const string Title = "title";
            public const string Images = "images";
        }

        public PlaylistFormEntry(string id, string title, System.Collections.Generic.IReadOnlyList<Image> images)
        {
            this.Id = id;
            this.Title = title;
            this.Images = images;
        }

        public string Id { get; }
        public string Title { get; }
        public System.Collections.Generic.IReadOnlyList<Image> Images { get; }

        /// <summary>
        /// The id comes from the caller, taken from the option key, not from the JSON body.
        /// </summary>
        public static PlaylistFormEntry FromJson(string id, JToken json)
        {
            if (json == null)
            {
                return null;
            }

            var entry = new PlaylistFormEntry(
                id,
                json.Value<string>(Fields.Title),
                json.ParseArrayOf(Fields.Images, Image.FromJson));

            return entry;
        }
    }

    /// <summary>
    /// A podcast whose episodes, read from the "content" key, are exposed as its browsable content.
    /// </summary>
    public class Podcast : AirableObject, IBrowsableAirableObject
    {
        public const string kTypeString = @"podcast";

        private static class Fields
        {
            public const string Title = @"title";
            public const string Url = @"url";
            public const string Description = @"description";
            public const string Images = @"images";
            public const string Episodes = @"content";
        }

        public Podcast(AirableObjectId id, string title, string description, string url, System.Collections.Generic.IReadOnlyList<Image> images, AirableObjectCollection episodes)
            : base(id)
        {
            this.Title = title;
            this.Description = description;
            this.Url = url;
            this.Images = images;
            this.Episodes = episodes;
        }

        public string Title { get; }
        public string Description { get; }
        public string Url { get; }
        public System.Collections.Generic.IReadOnlyList<Image> Images { get; }
        public AirableObjectCollection Episodes { get; }

        /// <summary>
        /// Lets browsing code treat the podcast like any other container by returning the episode
        /// collection.
        /// </summary>
        public AirableObjectCollection BrowseContent => Episodes;

        public static Podcast FromJson(AirableObjectId id, JToken json, IAirableObjectDeserializer objectDeserializer)
        {
            if (json == null)
            {
                return null;
            }

            var podcast = new Podcast(
                id,
                json.Value<string>(Fields.Title),
                json.Value<string>(Fields.Description),
                json.Value<string>(Fields.Url),
                json.ParseArrayOf(Fields.Images, Image.FromJson),
                AirableObjectCollection.FromJson(json[Fields.Episodes], objectDeserializer));

            return podcast;
        }
    }
}
