/*
 * Album metadata read from JSON through Newtonsoft, with a few read-only views over the raw
 * fields. Properties marked JsonProperty bind to the named keys, and the rest bind by property
 * name. The raw nested objects for artist, record label, media metadata and duration sit in the
 * *Internal properties, and the interface-facing properties read from them with fallbacks. Artwork
 * URIs are built on demand from ArtworkId by TidalClient.GetArtworkUri; ArtworkUri(resolution)
 * only picks a square size and then calls the width/height overload.
 */
using System;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using Newtonsoft.Json;

namespace CyreTro.Tidal
{
    /******************* Individual Data Objects ****************************/
    public class Album : IAlbum, IStreamable
    {
        public uint Id { get; set; }
        public string Title { get; set; }

        public uint NumberOfTracks { get; set; }
        public uint NumberOfVolumes { get; set; }
        public DateTime? ReleaseDate { get; set; }
        public string Copyright { get; set; }      

        public string Type { get; set; }
        public string Url { get; set; }
        public string ReleaseYear { get; set; }
        
        public string AlbumCover { get; set; }

        public uint PartialNumberOfTracks { get; set; }

        public string Genre { get; set; }
        
        /// <summary>
        /// Zero or negative raw durations read as 0, so a raw -1 gives 0 while 245 gives 245; the
        /// cast is only reached for positive values.
        /// </summary>
        public uint Duration { get { return DurationInternal <= 0 ? 0 : (uint)DurationInternal; } }

        /// <summary>
        /// With no artist object this yields an empty string rather than null; ArtistId below
        /// yields 0 in the same case.
        /// </summary>
        public string ArtistName { get { return ArtistInternal?.Name ?? string.Empty; } }

        public uint ArtistId { get { return ArtistInternal?.Id ?? 0; } }

        [JsonProperty(PropertyName = "artist")]
        public Artist ArtistInternal { get; set; }

        public IRecordLabel RecordLabel { get { return RecordLabelInternal; } }
        
        [JsonProperty(PropertyName = "recordLabel")]
        public RecordLabel RecordLabelInternal { get; set; }
        
        [JsonProperty(PropertyName = "duration")]
        public int DurationInternal { get; set; }

        [JsonProperty(PropertyName = "mediaMetadata")]
        public TidalMediaMetadata MediaMetadataInternal { get; set; }

        public ITidalMediaMetadata MediaMetadata { get { return MediaMetadataInternal; } }

        public DateTime? FavouritedAt { get; set; }

        public string SalesStartDate { get; set; }

        public bool SalesReady { get; set; }

        public bool AlbumOnly { get; set; }

        public bool TrackOnly { get; set; }

        public string PriceCode { get; set; }

        public string Cover { get; set; }

        /// <summary>
        /// The JSON "cover" key fills ArtworkId, which is the id passed on when artwork URIs are
        /// built.
        /// </summary>
        [JsonProperty(PropertyName = "cover")]
        public string ArtworkId { get; set; }

        /// <summary>
        /// Maps each resolution to a square size: Low 320x320, Medium 640x640, High 1280x1280. An
        /// unknown value trips the assertion and, if execution continues, asks for 0x0.
        /// </summary>
        public string ArtworkUri(EArtworkResolution aResolution)
        {
            uint width = 0, height = 0;
            switch (aResolution)
            {
                case EArtworkResolution.Low:
                {
                    width = 320;
                    height = 320;
                    break;
                }
                case EArtworkResolution.Medium:
                {
                    width = 640;
                    height = 640;
                    break;
                }
                case EArtworkResolution.High:
                {
                    width = 1280;
                    height = 1280;
                    break;
                }
                default:
                {
                    Do.Assert(false);
                    break;
                }
            }

            return ArtworkUri(width, height);
        }

        public string ArtworkUri(uint aWidth, uint aHeight)
        {
            return TidalClient.GetArtworkUri(ArtworkId, aWidth, aHeight);
        }

        public bool StreamReady { get; set; }

        public string StreamStartDate { get; set; }

        public bool AllowStreaming { get; set; }

        public bool PremiumStreamingOnly { get; set; }

        public override string ToString()
        {
            return string.Format("Album ({0})", Title);
        }
    }
}
