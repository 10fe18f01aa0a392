/*
 * Represents a titled link to an operation, parsed from a JSON object's "title" and "url" fields.
 * Standalone actions keep their parsed id and an Unknown action type. Actions inside an
 * ActionCollection get an empty id and a type derived from their key by the collection.
 */
using Airable.V2;

using Newtonsoft.Json.Linq;

using System;

namespace Airable.V2.Objects
{
    public class Action : AirableObject
    {
        public const string kTypeString = @"action";

        private static class Fields
        {
            public const string Title = @"title";
            public const string Url = @"url";
        }

        public Action(AirableObjectId id, EActionType actionType, string title, string url)
            : base(id)
        {
            this.ActionType = actionType;
            this.Title = title;
            this.Url = url;
        }

        #region Action properties

        public EActionType ActionType { get; }

        public string Title { get; }

        public string Url { get; }

        #endregion

        /// <summary>
        /// Reads the id from the same JSON object, then defers to the id overload; unlike Album's
        /// equivalent, it does not reject an invalid id.
        /// </summary>
        public static Action FromJson(JToken json)
        {
            if (json == null)
            {
                return null;
            }

            AirableObjectId itemId = AirableObjectId.FromJson(json);

            return Action.FromJson(itemId, json);
        }

        public static Action FromJson(AirableObjectId itemId, JToken json)
        {
            if (json == null)
            {
                return null;
            }

            string title = json.Value<string>(Fields.Title);
            string url = json.Value<string>(Fields.Url);

            // The type here is always Unknown because the JSON object itself carries no type; only
            // a collection key supplies one.
            return new Action(itemId, EActionType.Unknown, title, url);
        }

        /// <summary>
        /// Used by ActionCollection, which passes a type taken from the key. The action has no id
        /// of its own, so AirableObjectId.Empty is used.
        /// </summary>
        public static Action FromJsonAsPartOfActionCollection(EActionType type, JToken json)
        {
            if (json == null)
            {
                return null;
            }

            string title = json.Value<string>(Fields.Title);
            string url = json.Value<string>(Fields.Url);

            return new Action(AirableObjectId.Empty, type, title, url);
        }
    }
}
