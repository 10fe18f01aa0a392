/*
 * Parses the optional actions block of an object into two lists: favourite-collection actions
 * under "collection" and playlist actions under "playlist". Each side is an object whose "actions"
 * member maps an operation key to an action body, e.g.
 * {"collection":{"actions":{"insert":{...},"remove":{...}}}}. FromJson picks a key-to-type lookup
 * for each side and hands it to TryParseActions, which builds the Action list. Missing or
 * malformed parts produce empty lists, so the two lists are never null.
 */
using Airable.V2;

using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;

namespace Airable.V2.Objects
{
    public class ActionCollection
    {
        private static class Fields
        {
            public const string Collection = @"collection";
            public const string Playlist = @"playlist";
            public const string Actions = @"actions";
        }

        public ActionCollection(IReadOnlyList<Action> collectionActions, IReadOnlyList<Action> playlistActions)
        {
            this.CollectionActions = collectionActions;
            this.PlaylistActions = playlistActions;
        }

        public IReadOnlyList<Action> CollectionActions { get; }
        public IReadOnlyList<Action> PlaylistActions { get; }

        public static ActionCollection FromJson(JToken json)
        {
            if (json == null)
            {
                return null;
            }

            IReadOnlyList<Action> collectionActions =
                TryParseCollectionActions(json[Fields.Collection]);

            IReadOnlyList<Action> playlistActions =
                TryParsePlaylistActions(json[Fields.Playlist]);

            return new ActionCollection(collectionActions, playlistActions);
        }

        /// <summary>
        /// The same key means different things per side: "insert" here is AddToFavourites, whereas
        /// under "playlist" it is AddToPlaylist.
        /// </summary>
        private static IReadOnlyList<Action> TryParseCollectionActions(JToken json)
        {
            return TryParseActions(FavouriteActionTypeLookup, json);

            EActionType FavouriteActionTypeLookup(string id)
            {
                switch (id)
                {
                    case @"insert":
                        {
                            return EActionType.AddToFavourites;
                        }
                    case @"remove":
                        {
                            return EActionType.RemoveFromFavourites;
                        }
                    default:
                        {
                            return EActionType.Unknown;
                        }
                }
            }
        }

        private static IReadOnlyList<Action> TryParsePlaylistActions(JToken json)
        {
            return TryParseActions(PlaylistActionTypeLookup, json);

            // Playlists also accept "delete", which the collection side maps to Unknown.
            EActionType PlaylistActionTypeLookup(string id)
            {
                switch (id)
                {
                    case @"insert":
                        {
                            return EActionType.AddToPlaylist;
                        }
                    case @"remove":
                        {
                            return EActionType.RemoveFromPlaylist;
                        }
                    case @"delete":
                        {
                            return EActionType.DeletePlaylist;
                        }
                    default:
                        {
                            return EActionType.Unknown;
                        }
                }
            }
        }

        /// <summary>
        /// Each guard returns an empty array rather than null: a null token, a non-object token, an
        /// object without "actions", or an "actions" value that isn't an object. Keys the lookup
        /// doesn't know still produce an action, typed Unknown.
        /// </summary>
        private static IReadOnlyList<Action> TryParseActions(Func<string, EActionType> actionTypeLookup, JToken json)
        {
            if (json == null)
            {
                return Array.Empty<Action>();
            }

            JObject parentObject = json as JObject;

            if (parentObject == null)
            {
                return Array.Empty<Action>();
            }

            if (!parentObject.ContainsKey(Fields.Actions))
            {
                return Array.Empty<Action>();
            }

            JObject actionsObject = parentObject[Fields.Actions] as JObject;

            if (actionsObject == null)
            {
                return Array.Empty<Action>();
            }

            // Capacity 2 covers an insert/remove pair; the list grows if more keys are present.
            var populatedActions = new List<Action>(2);

            // Entries follow the JSON object's property order; the key picks the action type and
            // the value supplies title and url.
            foreach (var pair in actionsObject)
            {
                Action action = Action.FromJsonAsPartOfActionCollection(actionTypeLookup(pair.Key), pair.Value);
                if (action != null)
                {
                    populatedActions.Add(action);
                }
            }

            return populatedActions;
        }
    }
}
