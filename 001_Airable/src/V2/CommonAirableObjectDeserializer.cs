/*
 * Maps a parsed object id's ItemType string to the matching FromJson factory for each known object
 * type, returning null for types it doesn't recognise. Subclasses implement LoadFromJson, and
 * CommonObjectFromJson is protected for them to call. Albums, artists, directories, filters,
 * genres, languages, listings, places, playlists and tracks receive this deserializer. Their
 * nested entries are therefore parsed through the same LoadFromJson, recursing down the tree.
 */
using Airable.V2.Objects;

using Newtonsoft.Json.Linq;

using System;

namespace Airable.V2
{
    public abstract class CommonAirableObjectDeserializer : IAirableObjectDeserializer
    {
        public abstract IAirableObject LoadFromJson(JToken json);

        /// <summary>
        /// The caller has already parsed the id, so json is read only for the type-specific fields.
        /// Passing this rather than a fixed deserializer means nested objects go through the
        /// subclass's LoadFromJson override.
        /// </summary>
        protected IAirableObject CommonObjectFromJson(AirableObjectId id, JToken json)
        {
            switch (id.ItemType)
            {
                case AccessToken.kTypeString:
                    {
                        return Objects.AccessToken.FromJson(id, json);
                    }
                // Qualified with Objects because the System import also brings in a type named
                // Action.
                case Objects.Action.kTypeString:
                    {
                        return Objects.Action.FromJson(id, json);
                    }
                case Album.kTypeString:
                    {
                        return Album.FromJson(id, json, this);
                    }
                case Artist.kTypeString:
                    {
                        return Artist.FromJson(id, json, this);
                    }
                case Directory.kTypeString:
                    {
                        return Directory.FromJson(id, json, this);
                    }
                case Error.kTypeString:
                    {
                        return Error.FromJson(id, json);
                    }
                case Filter.kTypeString:
                    {
                        return Filter.FromJson(id, json, this);
                    }
                case Form.kTypeString:
                    {
                        return Form.FromJson(id, json);
                    }
                case Genre.kTypeString:
                    {
                        return Genre.FromJson(id, json, this);
                    }
                case Language.kTypeString:
                    {
                        return Language.FromJson(id, json, this);
                    }
                case Listing.kTypeString:
                    {
                        return Listing.FromJson(id, json, this);
                    }
                case Message.kTypeString:
                    {
                        return Message.FromJson(id, json);
                    }
                case Place.kTypeString:
                    {
                        return Place.FromJson(id, json, this);
                    }
                case Playlist.kTypeString:
                    {
                        return Playlist.FromJson(id, json, this);
                    }
                case Program.kTypeString:
                    {
                        return Program.FromJson(id, json);
                    }
                case Redirect.kTypeString:
                    {
                        return Redirect.FromJson(id, json);
                    }
                case Service.kTypeString:
                    {
                        return Service.FromJson(id, json);
                    }
                case Track.kTypeString:
                    {
                        return Track.FromJson(id, json, this);
                    }
                // Unknown ItemType values give null rather than an exception, so callers must
                // handle null.
                default:
                    {
                        return null;
                    }
            }
        }
    }
}
