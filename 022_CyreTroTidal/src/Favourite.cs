/*
 * Favourite<T> pairs an item with its Created time. FavouritesSummary holds the favourited ids for
 * each kind under upper-case JSON keys, with playlists as strings and the other kinds as ints.
 */
namespace CyreTro.Tidal
{
    using System;

    using Newtonsoft.Json;

    class Favourite<T>
    {
        public DateTime? Created { get; set; }
        public T Item { get; set; }
    }

    public class FavouritesSummary
    {
        [JsonProperty(PropertyName = "ALBUM")]
        public int[] Albums;

        [JsonProperty(PropertyName = "ARTIST")]
        public int[] Artists;

        [JsonProperty(PropertyName = "TRACK")]
        public int[] Tracks;

        [JsonProperty(PropertyName = "PLAYLIST")]
        public string[] Playlists;
    }
}
