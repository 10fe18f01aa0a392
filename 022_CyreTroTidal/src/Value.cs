/*
 * A flat holder that Json.NET fills from a top hit's value object; it has no behaviour of its own.
 * One class serves every kind of hit, so most members are nullable and a field a given kind does
 * not send stays null. Unattributed properties are matched by Json.NET's default name matching.
 * The three attributed members use ConcreteTypeJsonConverter so that JSON for an interface-typed
 * member is built as Artist, Album or ArtistRole.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;
using Newtonsoft.Json;

namespace CyreTro.Tidal
{
    /// <summary>
    /// The object a top hit holds, read with every field any kind may carry; the interface-typed members are read as the
    /// client's model classes.
    /// </summary>
    public class Value : IValue
    {
        public long? Id { get; set; }
        public string Title { get; set; }
        public long? Duration { get; set; }
        public double? ReplayGain { get; set; }
        public double? Peak { get; set; }
        public bool? AllowStreaming { get; set; }
        public bool? StreamReady { get; set; }
        public bool? AdSupportedStreamReady { get; set; }
        public string StreamStartDate { get; set; }
        public bool? PremiumStreamingOnly { get; set; }
        public long? TrackNumber { get; set; }
        public long? VolumeNumber { get; set; }
        public string Version { get; set; }
        /// <summary>
        /// Popularity is not nullable, so a hit that lacks it reads as 0 rather than null.
        /// </summary>
        public long Popularity { get; set; }
        public string Copyright { get; set; }
        public string Url { get; set; }
        public string Isrc { get; set; }
        public bool? Editable { get; set; }
        public bool? Explicit { get; set; }
        public string AudioQuality { get; set; }

        /// <summary>
        /// ItemConverterType applies the converter to each element of the list, not to the list
        /// itself.
        /// </summary>
        [JsonProperty(ItemConverterType = typeof(ConcreteTypeJsonConverter<Artist>))]
        public List<IArtist> Artists { get; set; }

        /// <summary>
        /// JsonConverter on a single member converts the one value.
        /// </summary>
        [JsonConverter(typeof(ConcreteTypeJsonConverter<Album>))]
        public IAlbum Album { get; set; }

        public long? NumberOfTracks { get; set; }
        public long? NumberOfVideos { get; set; }
        public long? NumberOfVolumes { get; set; }
        public string ReleaseDate { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// The Guid? members need GUID-formatted strings; any other string makes Json.NET fail the
        /// whole read.
        /// </summary>
        public Guid? Cover { get; set; }
        public string VibrantColor { get; set; }
        public Guid? VideoCover { get; set; }
        public string Upc { get; set; }
        public string Name { get; set; }
        public string Picture { get; set; }

        [JsonProperty(ItemConverterType = typeof(ConcreteTypeJsonConverter<ArtistRole>))]
        public List<IArtistRole> ArtistRoles { get; set; }

        public Guid? Uuid { get; set; }
        public string Description { get; set; }
        public string LastUpdated { get; set; }
        public string Created { get; set; }
        public bool? PublicPlaylist { get; set; }
        public Guid? Image { get; set; }
        public Guid? SquareImage { get; set; }

        [JsonProperty(ItemConverterType = typeof(ConcreteTypeJsonConverter<Artist>))]
        public List<IArtist> PromotedArtists { get; set; }

        public string LastItemAddedAt { get; set; }
        /// <summary>
        /// ImagePath and AdsUrl are object, so they keep whatever form Json.NET gives an untyped
        /// member.
        /// </summary>
        public object ImagePath { get; set; }
        public Guid? ImageId { get; set; }
        public object AdsUrl { get; set; }
        public bool? AdsPrePaywallOnly { get; set; }
    }
}
