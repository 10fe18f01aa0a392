/*
 * Holds one page of tracks with its offset, limit and total count.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

using CyreTro.Os.App;

namespace CyreTro.Qobuz
{
    public class Tracks : ITracks
    {
        [JsonProperty("offset")]
        public Int64 Offset { get; set; }

        [JsonProperty("limit")]
        public Int64 Limit { get; set; }

        [JsonProperty("total")]
        public Int64 Total { get; set; }


        /// <summary>
        /// ItemConverterType makes every element of items deserialize as Track, although the list
        /// is typed ITrack.
        /// </summary>
        [JsonProperty("items", ItemConverterType = typeof(ConcreteTypeJsonConverter<Track>))]
        public List<ITrack> TrackList { get; set; }
    }
}
