using Airable.V2;

using Newtonsoft.Json.Linq;

using System;

namespace Airable.V2.Objects
{
    /// <summary>
    /// A service error reduced to one message string.
    /// </summary>
    public class Error : AirableObject
    {
        public const string kTypeString = @"error";

        private static class Fields
        {
            public const string Message = @"message";
        }

        public Error(AirableObjectId id, string message)
            : base(id)
        {
            this.Message = message;
        }

        public string Message { get; }

        public static Error FromJson(AirableObjectId id, JToken json)
        {
            if (json == null)
            {
                return null;
            }

            // This value can be either a string or a message depending on whether the API version
            // is 1.1 or later (message is supported in 1.1 as of 2019/01/17).
            string message = string.Empty;
            // An object message is reduced to its Description. Any other token is read as a
            // string.
            if (json[Fields.Message]?.Type == JTokenType.Object)
            {
                message = Objects.Message.FromJson(json[Fields.Message]).Description;
            }
            else
            {
                message = json.Value<string>(Fields.Message);
            }

            return new Error(id, message);
        }
    }
}
