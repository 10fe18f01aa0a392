/*
 * Holds a token string and a server timestamp read from a JSON object with "token" and "time"
 * fields; the common deserializer builds it by its type string.
 */
using Airable.V2;
using Airable.V2.Objects;

using Newtonsoft.Json.Linq;


namespace Airable.V2.Objects
{
    class AccessToken : AirableObject
    {
        public const string kTypeString = @"accesstoken";

        private static class Fields
        {
            public const string Token = @"token";
            public const string Timestamp = @"time";
        }

        public AccessToken(AirableObjectId id, string value, uint serverTimestamp)
            : base(id)
        {
            this.Value = value;
            this.ServerTimestamp = serverTimestamp;
        }

        public string Value { get; }

        public uint ServerTimestamp { get; }

        public static AccessToken FromJson(AirableObjectId id, JToken json)
        {
            if (json == null)
            {
                return null;
            }

            string value = json.Value<string>(Fields.Token);
            // A missing "time" field reads as 0, and a negative value makes the uint conversion
            // throw.
            uint time = json.Value<uint>(Fields.Timestamp);

            return new AccessToken(id, value, time);
        }
    }
}
