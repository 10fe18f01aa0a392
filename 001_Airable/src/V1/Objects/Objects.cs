// The V1 object model: the radio directory's containers, stations, and the service's tokens, errors and messages.
using System.Collections.Generic;
using System.Linq;
using Airable.V1.Commands;
using Newtonsoft.Json.Linq;
using AirableObjectCollection = Airable.V2.Objects.AirableObjectCollection;

namespace Airable.V1.Objects
{
    public interface IBrowsableAirableObject : IAirableObject
    {
        IAirableObjectCollection BrowseContent { get; }
    }

    /// <summary>
    /// A browsable entry: title, link, artwork and a page of content (the content's shape is the V2 one).
    /// </summary>
    public abstract class Container : AirableObject, IBrowsableAirableObject
    {
        /// <summary>
        /// The deserializer is passed on to the content, so nested entries are built by the same
        /// switch that built this container, level by level.
        /// </summary>
        protected Container(AirableObjectId id, JToken json, IAirableObjectDeserializer objectDeserializer)
            : base(id)
        {
            // A missing key gives a null string; none of these fields is required.
            Title = json.Value<string>("title");
            Url = json.Value<string>("url");
            Images = json.ParseArrayOf("images", Image.FromJson);
            // The whole "content" token is handed over as it stands, and the V2 collection reads
            // paging and entries from it.
            BrowseContent = AirableObjectCollection.FromJson(json["content"], objectDeserializer);
        }

        public string Title { get; }
        public string Url { get; }
        public IReadOnlyList<Image> Images { get; }
        public IAirableObjectCollection BrowseContent { get; }
    }

    public class Directory : Container
    {
        public Directory(AirableObjectId id, JToken json, IAirableObjectDeserializer objectDeserializer) : base(id, json, objectDeserializer) { }
    }

    public class Filter : Container
    {
        public Filter(AirableObjectId id, JToken json, IAirableObjectDeserializer objectDeserializer) : base(id, json, objectDeserializer) { }
    }

    public class Language : Container
    {
        public Language(AirableObjectId id, JToken json, IAirableObjectDeserializer objectDeserializer) : base(id, json, objectDeserializer) { }
    }

    public class Place : Container
    {
        public Place(AirableObjectId id, JToken json, IAirableObjectDeserializer objectDeserializer) : base(id, json, objectDeserializer) { }
    }

    public class Listing : Container
    {
        /// <summary>
        /// The item id of the service's own top listing; AirableServiceDetailsV1.FromListing splits
        /// such a listing into endpoints and menu.
        /// </summary>
        public const string kRootItemId = "root";

        public Listing(AirableObjectId id, JToken json, IAirableObjectDeserializer objectDeserializer) : base(id, json, objectDeserializer) { }

        /// <summary>
        /// The service's own root listing, the reply to a refresh.
        /// </summary>
        public static bool IsRootListing(IAirableObject obj)
        {
            // The test checks only the class and the third id entry, e.g. ["svc", "listing",
            // "root"]; the service id is not compared.
            return obj is Listing && obj.ItemId == kRootItemId;
        }
    }

    /// <summary>
    /// A station: its details, favourite actions, place, language, streams and networks.
    /// </summary>
    public class Radio : AirableObject
    {
        public Radio(AirableObjectId id, JToken json, IAirableObjectDeserializer objectDeserializer)
            : base(id)
        {
            Title = json.Value<string>("title");
            Slogan = json.Value<string>("slogan");
            Description = json.Value<string>("description");
            Url = json.Value<string>("url");
            Images = json.ParseArrayOf("images", Image.FromJson);
            // Action.FromJson never returns null and does not check the id, so an action without
            // an id is kept with the Empty id rather than dropping the whole list.
            Actions = json.ParseArrayOf("actions", Action.FromJson);
            // The nested object goes through the deserializer, and the cast gives null both when
            // that fails and when the token is of another type, e.g. a "directory" under "place".
            Place = objectDeserializer.LoadFromJson(json["place"]) as Place;
            Language = objectDeserializer.LoadFromJson(json["language"]) as Language;
            // Only each stream's "url" is kept; a stream entry without one still yields a Stream
            // with a null Url.
            Streams = json.ParseArrayOf("streams", j => new Stream(j.Value<string>("url")));
            Networks = json.ParseArrayOf("networks", j => new Network(j.Value<string>("name"), j.Value<string>("description")));
        }

        public string Title { get; }
        public string Slogan { get; }
        public string Description { get; }
        public string Url { get; }
        public IReadOnlyList<Image> Images { get; }
        public IReadOnlyList<Action> Actions { get; }
        public Place Place { get; }
        public Language Language { get; }
        public IReadOnlyList<Stream> Streams { get; }
        public IReadOnlyList<Network> Networks { get; }
    }

    public class Stream
    {
        public Stream(string url)
        {
            Url = url;
        }

        public string Url { get; }
    }

    public class Network
    {
        public Network(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public string Name { get; }
        public string Description { get; }
    }

    public class Image
    {
        public Image(string url, uint width, uint height)
        {
            Url = url;
            Width = width;
            Height = height;
        }

        public string Url { get; }
        public uint Width { get; }
        public uint Height { get; }

        public static Image FromJson(JToken json)
        {
            // A missing width or height becomes 0, so callers cannot tell "unknown size" from a
            // zero size.
            return new Image(json.Value<string>("url"), json.Value<uint?>("width") ?? 0, json.Value<uint?>("height") ?? 0);
        }
    }

    public class AccessToken : AirableObject
    {
        public AccessToken(AirableObjectId id, JToken json)
            : base(id)
        {
            Value = json.Value<string>("token");
            // A missing "time" becomes 0.
            ServerTimestamp = json.Value<uint?>("time") ?? 0;
        }

        public string Value { get; }
        public uint ServerTimestamp { get; }
    }

    public class Error : AirableObject
    {
        /// <summary>
        /// The item id the service puts on an error when it refuses the access token.
        /// </summary>
        public const string kAuthenticationItemId = "authentication";

        public Error(AirableObjectId id, JToken json)
            : base(id)
        {
            Message = json.Value<string>("message");
        }

        public string Message { get; }

        /// <summary>
        /// The access token was refused (missing, unknown or expired).
        /// </summary>
        public static bool IsAuthenticationError(IAirableObject obj)
        {
            // Only the third id entry is compared, e.g. ["svc", "error", "authentication"].
            return obj is Error && obj.ItemId == kAuthenticationItemId;
        }
    }

    public class Message : AirableObject
    {
        public Message(AirableObjectId id, JToken json)
            : base(id)
        {
            Title = json.Value<string>("title");
            Description = json.Value<string>("description");
        }

        public string Title { get; }
        public string Description { get; }
    }
}

namespace Airable.V1.Commands
{
    /// <summary>
    /// A request the service offers on an entry, e.g. to favourite a station or to search.
    /// </summary>
    public class Action : AirableObject
    {
        /// <summary>
        /// Item ids of the actions a station offers for adding and removing it as a favourite.
        /// </summary>
        public const string kFavourite = "favourite";
        public const string kUnfavourite = "unfavourite";

        public Action(AirableObjectId id, string title, string url)
            : base(id)
        {
            Title = title;
            Url = url;
        }

        public string Title { get; }
        public string Url { get; }

        /// <summary>
        /// Only the item id is compared, e.g. an action with id ["svc", "action", "favourite"] and
        /// any URL.
        /// </summary>
        public bool IsFavouriteAction() => ItemId == kFavourite;

        public bool IsUnfavouriteAction() => ItemId == kUnfavourite;

        public static Action FromJson(JToken json)
        {
            // The id is read without an IsValid check, unlike LoadFromJson.
            return new Action(AirableObjectId.FromJson(json), json.Value<string>("title"), json.Value<string>("url"));
        }
    }
}
