/*
 * Pairs one playable item with a group id and an optional index, and maps each format enum value
 * to its short request string. Deserialize only records the client it is given.
 */
using System;
using CyreTro.CloudPlaylist.Clients;
using Newtonsoft.Json;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.CloudPlaylist.Models
{
    public class GroupedPlayableItem : IGroupedPlayableItem, IDeserializable<CloudPlaylistClient>
    {
        public PlayableItem PlayableItem { get; set; }
        public string GroupId { get; set; }
        /// <summary>
        /// Nullable, so a missing index stays null instead of reading as 0.
        /// </summary>
        public int? Index { get; set; }
        public CloudPlaylistClient Client { get; set; }

        public void Deserialize(CloudPlaylistClient cloudPlaylistClient)
        {
            Client = cloudPlaylistClient;
        }
    }

    public static class GroupedPlayableItemFormat
    {
        private static readonly string Complete = "all";
        private static readonly string IdOnly = "ids";
        private static readonly string IdTitleAndArtworkOnly = "compact";


        /// <summary>
        /// Extension method: any value outside the three named cases returns an empty string
        /// instead of throwing.
        /// </summary>
        public static string GetFormatStringFromDescription(this EGroupedPlayableItemFormat format)
        {
            switch (format)
            {
                case EGroupedPlayableItemFormat.Complete:
                    return Complete;
                case EGroupedPlayableItemFormat.IdOnly:
                    return IdOnly;
                case EGroupedPlayableItemFormat.IdTitleAndArtworkOnly:
                    return IdTitleAndArtworkOnly;
                default:
                    return string.Empty;
            }
        }
    }
}
