/*
 * Reads a service's authentication block: a status string and a map of named actions, taken from
 * "authentication.status" and "authentication.actions" inside the given token. Each action is
 * parsed with an Unknown action type and stored under its property name, which is how callers find
 * "login" or "logout".
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Airable.V2.Objects
{
    public class ServiceAuthentication
    {
        private static class Fields
        {
            public const string Authentication = "authentication";
            public const string Status = "status";
            public const string Actions = "actions";
        }

        public ServiceAuthentication(string status, IReadOnlyDictionary<string, Action> actions)
        {
            Status = status;
            Actions = actions;
        }

        public string Status { get; }
        public IReadOnlyDictionary<string, Action> Actions { get; }

        public static ServiceAuthentication FromJson(JToken json)
        {
            if (json == null)
            {
                return null;
            }

            JToken authenticationJson = json[Fields.Authentication];
            // Yields no authentication if "actions" exists but lacks "authentication".
            if (authenticationJson == null)
            {
                return null;
            }
            string status = authenticationJson.Value<string>(Fields.Status);

            Dictionary<string, Action> actions = new Dictionary<string, Action>();
            // The "actions" value must be a JSON object, and when it is absent the map is empty
            // rather than null. For example, {"login": {...}} gives one entry keyed "login".
            JObject actionsJObject = (JObject)authenticationJson[Fields.Actions];
            if (actionsJObject != null)
            {
                foreach (var action in actionsJObject)
                {
                    string key = action.Key;
                    Action value = Action.FromJsonAsPartOfActionCollection(EActionType.Unknown, action.Value);
                    actions.Add(key, value);
                }
            }

            ServiceAuthentication result = new ServiceAuthentication(
                status,
                actions );

            return result;
        }

    }

}
