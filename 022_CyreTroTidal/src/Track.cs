/*
 * Track model filled from JSON by Newtonsoft.Json, with the nested artist, album, record label and
 * media metadata objects landing in the *Internal properties. The ITrack members read through
 * those objects, giving an empty string when an object is missing. The raw signed duration is
 * clamped to an unsigned value. Artwork is taken from the album first, then from the artist.
 */
using System;
using CyreTro.Os.App;

using Newtonsoft.Json;

namespace CyreTro.Tidal
{
    public class Track : ITrack
    {
        /// <summary>
        /// Each nested object stays null when its key is absent from the JSON, and the getters
        /// below fall back accordingly.
        /// </summary>
        [JsonProperty(PropertyName = "artist")]
        public Artist ArtistInternal { get; set; }

        [JsonProperty(PropertyName = "album")]
        public Album AlbumInternal { get; set; }

        [JsonProperty(PropertyName = "recordLabel")]
        public RecordLabel RecordLabelInternal { get; set; }

        [JsonProperty(PropertyName = "mediaMetadata")]
        public TidalMediaMetadata MediaMetadataInternal { get; set; }

        [JsonProperty(PropertyName = "duration")]
        public Int32 DurationInternal { get; set; }

        // NOTE: This seems to be an index to an internal store of all tracks.
        // Regular API calls will be result in a track appearing in the currently displayed results
        // OR in multiple locations.
        // Use OriginalIndex for reliable, per-display-set indexing
        [JsonProperty(PropertyName = "index")]
        public uint Index { get; set; }

        public string ETag { get; set; }

        // The original index of the track in the current display set (matches Tidal app indexing)
        public uint OriginalIndex { get; set; }

        public uint Id { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Zero or negative raw values become 0 before the unsigned cast, so -5 gives 0 instead of
        /// wrapping, while 245 stays 245.
        /// </summary>
        public uint Duration { get { return (this.DurationInternal <= 0 ? 0 : (uint)this.DurationInternal); } }
        public uint TrackNumber { get; set; }
        public uint VolumeNumber { get; set; }
        public string Version { get; set; }
        public uint Popularity { get; set; }
        public string Copyright { get; set; }
        public string Description { get; set; }
        public string Url { get; set; }
        public string SalesStartDate { get; set; }
        public bool SalesReady { get; set; }
        public bool AlbumOnly { get; set; }

        // NOTE: Appears to be popularCode in other objects.
        // Could be an enum.
        public string PriceCode { get; set; }

        /// <summary>
        /// A missing artist or album gives String.Empty rather than throwing; a null Name or Title
        /// is passed through unchanged.
        /// </summary>
        public string ArtistName { get { return (this.ArtistInternal != null ? this.ArtistInternal.Name : String.Empty); } }
        public string AlbumName { get { return (this.AlbumInternal != null ? this.AlbumInternal.Title : String.Empty); } }
        /// <summary>
        /// Empty when the album or its Id is missing; otherwise the Id's ToString form, so an Id of
        /// 12345 becomes "12345".
        /// </summary>
        public string AlbumId { get { return ((this.AlbumInternal != null && this.AlbumInternal.Id != null ? this.AlbumInternal.Id.ToString() : String.Empty) ?? String.Empty); } }

        // NOTE: Most of the Artist object returned is null/empty
        public string ArtistId { get { return ((this.ArtistInternal != null && this.ArtistInternal.Id != null ? this.ArtistInternal.Id.ToString() : String.Empty) ?? String.Empty); } }

        /// <summary>
        /// These return the deserialised objects through their interfaces and are null when the
        /// JSON lacked them.
        /// </summary>
        public IRecordLabel RecordLabel { get { return this.RecordLabelInternal; } }
        public ITidalMediaMetadata MediaMetadata { get { return this.MediaMetadataInternal; } }

        /// <summary>
        /// Album artwork wins. The artist's artwork is used only when there is no album, and
        /// String.Empty when neither object is present.
        /// </summary>
        public string ArtworkUri(EArtworkResolution aResolution)
        {
            if (this.AlbumInternal != null)
                return this.AlbumInternal.ArtworkUri(aResolution);

            if (this.ArtistInternal != null)
                return this.ArtistInternal.ArtworkUri(aResolution);

            return String.Empty;
        }

        /// <summary>
        /// Same album-then-artist fallback, with the width and height passed on unchanged.
        /// </summary>
        public string ArtworkUri(uint aWidth, uint aHeight)
        {
            if (this.AlbumInternal != null)
                return this.AlbumInternal.ArtworkUri(aWidth, aHeight);

            if (this.ArtistInternal != null)
                return this.ArtistInternal.ArtworkUri(aWidth, aHeight);

            return String.Empty;
        }

        public DateTime? FavouritedAt { get; set; }
        public bool StreamReady { get; set; }

        /// <summary>
        /// Kept as the raw JSON string, unlike the album's nullable DateTime ReleaseDate.
        /// </summary>
        [JsonProperty(PropertyName = "releaseDate")]
        public string ReleaseDate { get; set; }

        public string StreamStartDate { get; set; }
        public bool AllowStreaming { get; set; }
        public bool PremiumStreamingOnly { get; set; }

        /// <summary>
        /// Json.NET cannot create an interface instance, so the converter supplies TrackMixes as
        /// the concrete type.
        /// </summary>
        [JsonProperty("mixes")]
        [JsonConverter(typeof(ConcreteTypeJsonConverter<TrackMixes>))]
        public ITrackMixes Mixes { get; set; }

        /// <summary>
        /// Shows the title only, e.g. "Track (Intro)"; a null title gives "Track ()".
        /// </summary>
        public override string ToString()
        {
            return String.Format("Track ({0})", this.Title);
        }
    }
}
