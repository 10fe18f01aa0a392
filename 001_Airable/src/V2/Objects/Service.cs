/*
 * Represents a generic Airable service entry with a name, URL, caption, description and
 * authentication state. The name is read from "title" and the URL from "url". The authentication
 * comes from the "actions" object, which ServiceAuthentication searches for its own
 * "authentication" block.
 */
using Newtonsoft.Json.Linq;

namespace Airable.V2.Objects
{
    public class Service : AirableObject
    {
        new private static class Fields
        {
            public const string Name = "title";
            public const string Caption = "caption";
            public const string Description = "description";
            public const string AirableUrl = "url";
            public const string Actions = "actions";
        }

        public const string kTypeString = "service";

        public Service( AirableObjectId id, string serviceName, string airableUrl, 
            string caption, string description, ServiceAuthentication authentication)
            : base(id)
        {
            ServiceName = serviceName;
            AirableUrl = airableUrl;
            Caption = caption;
            Description = description;
            Authentication = authentication;
        }

        public string ServiceName { get; }
        public string AirableUrl { get; }
        public string Caption { get; }
        public string Description { get;  }
        public ServiceAuthentication Authentication { get; }

        public static Service FromJson(AirableObjectId id, JToken json)
        {
            if (json == null)
            {
                return null;
            }

            // When "actions" is missing or has no "authentication" block, Authentication is null,
            // so callers must check it before use.
            return new Service(
                id,
                json.Value<string>(Fields.Name),
                json.Value<string>(Fields.AirableUrl),
                json.Value<string>(Fields.Caption),
                json.Value<string>(Fields.Description),
                ServiceAuthentication.FromJson(json[Fields.Actions]));
        }
    }
}
