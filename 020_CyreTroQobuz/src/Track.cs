/*
 * Maps one track object from the JSON API onto ITrack and IStreamable. Interface-typed members
 * carry ConcreteTypeJsonConverter so Json.NET knows which class to build for nested audio info,
 * contributors, article ids and album. Several properties are renamed from their keys, such as
 * streamable to AllowStreaming and streamable_at to StreamStartDate.
 */
using System;

using Newtonsoft.Json;

using CyreTro.Os.App;

namespace CyreTro.Qobuz
{
    public class Track : ITrack, IStreamable
    {
        #region Properties

        /// <summary>
        /// Unsigned: a negative value in the payload makes Json.NET fail the conversion instead of
        /// storing it.
        /// </summary>
        [JsonProperty("maximum_bit_depth")]
        public UInt32 MaxBitDepth { get; set; }

        [JsonProperty("copyright")]
        public string Copyright { get; set; }

        [JsonProperty("performers")]
        public string Performers { get; set; }

        [JsonProperty("audio_info")]
        [JsonConverter(typeof(ConcreteTypeJsonConverter<AudioInfo>))]
        public IAudioInfo AudioInfo { get; set; }

        [JsonProperty("performer")]
        [JsonConverter(typeof(ConcreteTypeJsonConverter<TrackContributor>))]
        public ITrackContributor Performer { get; set; }

        [JsonProperty("article_ids")]
        [JsonConverter(typeof(ConcreteTypeJsonConverter<ArticleIds>))]
        public IArticleIds ArticleIds { get; set; }

        [JsonProperty("album")]
        [JsonConverter(typeof(ConcreteTypeJsonConverter<Album>))]
        public IAlbum Album { get; set; }

        /// <summary>
        /// Typed Object, so Json.NET keeps whatever shape arrives, a token tree for an object,
        /// without binding it to a class.
        /// </summary>
        [JsonProperty("work")]
        public Object Work { get; set; }

        [JsonProperty("composer")]
        [JsonConverter(typeof(ConcreteTypeJsonConverter<TrackContributor>))]
        public ITrackContributor Composer { get; set; }

        [JsonProperty("isrc")]
        public String Isrc { get; set; }

        [JsonProperty("title")]
        public String Title { get; set; }

        [JsonProperty("version")]
        public String Version { get; set; }

        [JsonProperty("duration")]
        [JsonConverter(typeof(NotNegativeJsonConverter))]
        public Int64 Duration { get; set; }

        [JsonProperty("parental_warning")]
        public Boolean ParentalWarning { get; set; }

        [JsonProperty("track_number")]
        public UInt32 TrackNumber { get; set; }

        [JsonProperty("maximum_channel_count")]
        public Int64 MaximumChannelCount { get; set; }

        [JsonProperty("id")]
        public String Id { get; set; }

        [JsonProperty("media_number")]
        public Int64 MediaNumber { get; set; }

        /// <summary>
        /// A Double, so fractional rates such as 44.1 keep their decimals.
        /// </summary>
        [JsonProperty("maximum_sampling_rate")]
        public Double MaxSamplingRate { get; set; }

        [JsonProperty("purchasable")]
        public Boolean Purchasable { get; set; }

        /// <summary>
        /// Nullable: a null or missing key leaves it null, whereas a JSON null for a non-nullable
        /// field such as PurchasableAt makes Json.NET throw.
        /// </summary>
        [JsonProperty("purchased_at")]
        public UInt64? PurchasedAt { get; set; }

        [JsonProperty("previewable")]
        public Boolean Previewable { get; set; }

        [JsonProperty("sampleable")]
        public Boolean Sampleable { get; set; }

        [JsonProperty("downloadable")]
        public Boolean Downloadable { get; set; }

        [JsonProperty("displayable")]
        public Boolean Displayable { get; set; }

        [JsonProperty("purchasable_at")]
        public Int64 PurchasableAt { get; set; }

        [JsonProperty("hires")]
        public Boolean HiRes { get; set; }

        [JsonProperty("hires_streamable")]
        public Boolean HiresStreamable { get; set; }

        [JsonProperty("hires_purchased")]
        public Boolean HiResPurchased { get; set; }

        /// <summary>
        /// Nullable like PurchasedAt, so an unfavourited track can carry null here.
        /// </summary>
        [JsonProperty("favorited_at")]
        public UInt64? FavouritedAt { get; set; }

        [JsonProperty("playlist_track_id")]
        public String PlaylistTrackID { get; set; }

        /// <summary>
        /// The streamable key is exposed as AllowStreaming; an absent key reads as false.
        /// </summary>
        [JsonProperty("streamable")]
        public Boolean AllowStreaming { get; set; }

        [JsonProperty("streamable_at")]
        public Int64 StreamStartDate { get; set; }

        #endregion
    }
}
