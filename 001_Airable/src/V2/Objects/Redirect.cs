/*
 * Holds a single target URL read from "url". The Deezer deserializer builds it for both "redirect"
 * and "oauth" items, and the OAuth login flow returns its Url.
 */
using Newtonsoft.Json.Linq;

namespace Airable.V2.Objects
{
    public class Redirect : AirableObject
    {
        new private static class Fields
        {
            public const string Url = "url";
        }

        public const string kTypeString = "redirect";

        public Redirect(AirableObjectId id, string url)
            : base(id)
        {
            Url = url;
        }

        public string Url { get; }

        public static Redirect FromJson(AirableObjectId id, JToken json)
        {
            if (json == null)
            {
                return null;
            }

            return new Redirect(id, json.Value<string>(Fields.Url));
        }
    }
}
