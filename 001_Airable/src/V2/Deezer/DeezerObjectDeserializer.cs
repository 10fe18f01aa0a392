/*
 * Maps Airable JSON to Deezer-aware objects. The identifier decides first, then the item type, and
 * anything unrecognised falls back to the common deserializer. Podcast and service objects receive
 * this deserializer, so their nested content is parsed by the same rules.
 */
using Airable.V2.Deezer.Objects;
using Airable.V2.Objects;
using Newtonsoft.Json.Linq;

namespace Airable.V2.Deezer
{
    public class DeezerObjectDeserializer : CommonAirableObjectDeserializer
    {
        public override IAirableObject LoadFromJson( JToken json )
        {
            AirableObjectId id = AirableObjectId.FromJson( json );
            // JSON without a valid identifier yields null rather than an object.
            if ( id.IsValid == false )
            {
                return null;
            }

            // These item ids are checked before the type switch, so they take precedence whatever
            // their item type is.
            if (id.ItemId == "playlist-selection")
            {
                return PlaylistForm.FromJson(id, json);
            }

            if (id.ItemId == "playlist-insert")
            {
                return PlaylistActionResponse.FromJson(id, json);
            }

            IAirableObject result;

            switch( id.ItemType )
            {
                case Authentication.kTypeString:
                    result = Authentication.FromJson(id, json);
                    break;
                case Episode.kTypeString:
                    result = Episode.FromJson(id, json);
                    break;
                case Mix.kTypeString:
                    result = Mix.FromJson( id, json );
                    break;
                case Podcast.kTypeString:
                    result = Airable.V2.Deezer.Objects.Podcast.FromJson( id, json, this );
                    break;
                case Redirect.kTypeString:
                    result = Airable.V2.Objects.Redirect.FromJson( id, json );
                    break;
                case DeezerService.kTypeString:
                    result = DeezerService.FromJson( id, json, this );
                    break;
                // "oauth" items are built as Redirect, which is what the OAuth login flow casts
                // its second reply to.
                case "oauth":
                    result = Airable.V2.Objects.Redirect.FromJson(id, json);
                    break;
                default:
                    result = CommonObjectFromJson(id, json);
                    break;
            }

            return result;
        }
    }
}
