/*
 * Models a playlist as Newtonsoft.Json reads it, mapping snake_case keys onto properties. Owner,
 * genres and tracks are interface-typed, so they go through ConcreteTypeJsonConverter with
 * PlaylistOwner, Genre or Tracks as its type argument. Two members reshape raw values when read:
 * Duration turns a negative duration into zero, and Description turns <br> markup into line
 * breaks.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

using CyreTro.Os.App;

namespace CyreTro.Qobuz
{
    public class Playlist : IPlaylist
    {
        /// <summary>
        /// Raw description as set or deserialized; the getter formats a copy on every read, so this
        /// field keeps the original text.
        /// </summary>
        private string descriptionInternal;

        [JsonProperty("owner")]
        [JsonConverter(typeof(ConcreteTypeJsonConverter<PlaylistOwner>))]
        public IPlaylistOwner PlaylistOwner { get; set; }

        [JsonProperty("users_count")]
        public uint UsersCount { get; set; }

        [JsonProperty("images")]
        public List<string> Images { get; set; }

        [JsonProperty("images150")]
        public List<string> Images150 { get; set; }

        [JsonProperty("images300")]
        public List<string> Images300 { get; set; }

        [JsonProperty("is_collaborative")]
        public bool IsCollaborative { get; set; }

        [JsonProperty("created_at")]
        public ulong CreatedAt { get; set; }

        /// <summary>
        /// Receives the JSON "duration" value as a signed int; the JsonProperty attribute lets
        /// Newtonsoft.Json fill it even though it is private.
        /// </summary>
        [JsonProperty("duration")]
        private int DurationInternal { get; set; }

        public uint Duration
        {
            // A negative stored value reads back as 0, so -5 gives 0 and 240 gives 240.
            get => DurationInternal > 0 ? (uint)DurationInternal : 0;
            set => DurationInternal = (int)value;
        }

        [JsonProperty("updated_at")]
        public ulong UpdatedAt { get; set; }

        [JsonProperty("published_from")]
        public ulong PublishedFrom { get; set; }

        [JsonProperty("published_to")]
        public ulong PublishedTo { get; set; }

        /// <summary>
        /// The converter is applied to each element of the genres array, unlike owner and tracks,
        /// where it is applied to the whole property.
        /// </summary>
        [JsonProperty("genres", ItemConverterType=typeof(ConcreteTypeJsonConverter<Genre>))]
        public List<IGenre> Genres { get; set; }

        [JsonProperty("tracks_count")]
        public uint NumberOfTracks { get; set; }

        [JsonProperty("public_at")]
        public ulong PublicAt { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("is_public")]
        public bool IsPublic { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("is_featured")]
        public bool IsFeatured { get; set; }
        
        /// <summary>
        /// This property has a private setter, which the serializer uses to fill it from the
        /// reply.
        /// </summary>
        [JsonProperty("tracks")]
        [JsonConverter(typeof(ConcreteTypeJsonConverter<Tracks>))]
        public ITracks Tracks { get; private set; }

        [JsonProperty("description")]
        public string Description
        {
            get => FormatDescription(descriptionInternal);
            set => descriptionInternal = value;
        }

        private string FormatDescription(string description)
        {
            // Only text that contains <br> is changed. CR and LF are removed first so that only
            // <br> tags produce line breaks, then each tag becomes Environment.NewLine. For
            // example, "a\r\n<br>b" becomes "a", NewLine, "b". Null, or text without <br>, is
            // returned unchanged.
            if (description?.Contains("<br>") == true)
                description = description
                    .Replace("\r", string.Empty)
                    .Replace("\n", string.Empty)
                    .Replace("<br>", Environment.NewLine);

            return description;
        }

        [JsonProperty("image_rectangle")]
        public List<string> PlaylistHeaderImages { get; set; }
    }
}
