/*
 * Represents a message item with a title, a description and optional buttons. There are two
 * parsers. One reads the identifier from the JSON and returns null when it is invalid; the other
 * takes an already-parsed identifier and rejects only null JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Airable.V2.Objects
{
    public class Message : AirableObject
    {
        new private static class Fields
        {
            public const string Title = "title";
            public const string Description = "description";
            public const string Buttons = "buttons";
        }

        public const string kTypeString = "message";

        public Message( AirableObjectId id, string title, string description, IReadOnlyList<FormButton> buttons )
            : base( id )
        {
            Title = title;
            Description = description;
            Buttons = buttons;
        }

        public string Title { get; }
        public string Description { get; }
        public IReadOnlyList<FormButton> Buttons { get;  }

        /// <summary>
        /// Used for nested messages, such as the OAuth and code entries of an authentication reply,
        /// where the id comes from the same token.
        /// </summary>
        public static Message FromJson(JToken json)
        {
            AirableObjectId id = AirableObjectId.FromJson(json);
            if (id.IsValid == false)
            {
                return null;
            }

            return FromJson(id, json);
        }

        public static Message FromJson(AirableObjectId id, JToken json)
        {
            if (json == null)
            {
                return null;
            }

            return new Message( id,
                json.Value<string>(Fields.Title), json.Value<string>(Fields.Description),
                json.ParseArrayOf(Fields.Buttons, FormButton.FromJson));
        }
    }
}
