/*
 * Holds one playable item's metadata: track, album, work, episode, audio format and descriptive
 * fields. Three total-count properties carry JsonProperty attributes, so Newtonsoft.Json maps them
 * to the names discs, tracks and episodes. Deserialize only stores the client it receives.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using CyreTro.CloudPlaylist.Clients;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.CloudPlaylist.Models
{
    public class PlayableItem : IPlayableItem, IDeserializable<CloudPlaylistClient>
    {
        public string Id { get; set; }
        public EDatumType Type { get; set; }
        public string Provider { get; set; }
        public string Title { get; set; }
        public string Artwork { get; set; }
        public string Uri { get; set; }
        /// <summary>
        /// List properties are not initialised here, so they stay null until assigned.
        /// </summary>
        public List<string> Artist { get; set; }
        public List<string> Composer { get; set; }
        public List<string> Conductor { get; set; }
        public List<string> Genre { get; set; }
        public string AlbumTitle { get; set; }
        public string AlbumArtwork { get; set; }
        public List<string> AlbumArtist { get; set; }
        public List<string> AlbumGenre { get; set; }
        /// <summary>
        /// The uint fields default to 0, so an unset value cannot be told apart from a real zero.
        /// </summary>
        public uint Year { get; set; }
        public uint Disc { get; set; }
        /// <summary>
        /// The attribute binds this property to the JSON name discs; renaming the property leaves
        /// that binding in place.
        /// </summary>
        [JsonProperty(PropertyName = "discs")]
        public uint TotalDiscs { get; set; }
        public uint Track { get; set; }
        [JsonProperty(PropertyName = "tracks")]
        public uint TotalTracks { get; set; }
        public uint Channels { get; set; }
        public uint BitDepth { get; set; }
        public uint SampleRate { get; set; }
        public uint BitRate { get; set; }
        public uint Duration { get; set; }
        public string MimeType { get; set; }
        public string Work { get; set; }
        public string Movement { get; set; }
        public string Show { get; set; }
        public uint Episode { get; set; }
        [JsonProperty(PropertyName = "episodes")]
        public uint TotalEpisodes { get; set; }
        public List<string> Author { get; set; }
        public List<string> Narrator { get; set; }
        public List<string> Performer { get; set; }
        public string Publisher { get; set; }
        /// <summary>
        /// DateTime is a value type, so an unset value reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime Published { get; set; }
        public string Website { get; set; }
        public string Location { get; set; }
        public string Details { get; set; }
        public string Description { get; set; }
        public uint Rating { get; set; }
        public string Extensions { get; set; }
        public CloudPlaylistClient Client { get; set; }

        /// <summary>
        /// Only sets Client; no other property is filled or checked here.
        /// </summary>
        public void Deserialize(CloudPlaylistClient cloudPlaylistClient)
        {
            Client = cloudPlaylistClient;
        }
    }
}
