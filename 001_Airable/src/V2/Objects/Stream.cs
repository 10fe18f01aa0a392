/*
 * Holds one playable stream: the item id taken from the token's identifier, and the URL from
 * "url".
 */
using Newtonsoft.Json.Linq;

namespace Airable.V2.Objects
{
    public class Stream
    {
        private static class Fields
        {
            public const string Url = "url";
        }

        public Stream( string id, string url )
        {
            Id = id;
            Url = url;
        }

        public string Id { get;  }
        public string Url { get; }

        public static Stream FromJson( JToken json )
        {
            if ( json == null )
            {
                return null;
            }

            var id = AirableObjectId.FromJson( json );
            var url = json.Value< string >( Fields.Url );

            // The id's validity is not checked, so its ItemId is used as is.
            return new Stream( id.ItemId, url );
        }
    }
}
