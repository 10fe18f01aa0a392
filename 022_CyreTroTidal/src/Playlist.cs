/*
 * Playlist metadata read from JSON, with a creator object, a raw duration and two image ids: a
 * plain one under "image" and a square one under "squareImage". PlaylistCreator keeps the creator
 * id and, after Deserialize, the TidalClient passed in. Artwork URIs come from
 * TidalClient.GetArtworkUri. The resolution overload picks a square size and calls the
 * width/height overload, which defaults to the square image id.
 */
namespace CyreTro.Tidal
{
    using System;

    using Newtonsoft.Json;

    using CyreTro.MediaEndpoint.Support;
    using CyreTro.Os.App;

    public class PlaylistCreator
    {
        public uint Id { get; set; }

        public  TidalClient Client { get; set; }

        public void Deserialize(TidalClient aClient)
        {
            Client = aClient;
        }
    }

    public class Playlist : IPlaylist, IETagObject
    {
        public uint Id { get; set; }
        public string Uuid { get; set; }
        public string Title { get; set; }
        public uint NumberOfTracks { get; set; }

        /// <summary>
        /// Reads through CreatorInternal, so a playlist without a "creator" object cannot supply
        /// this value.
        /// </summary>
        public uint CreatorId { get { return CreatorInternal.Id; } }

        [JsonProperty(PropertyName = "creator")]
        public PlaylistCreator CreatorInternal { get; set; }

        public string Description { get; set; }
        
        /// <summary>
        /// Clamps zero or negative raw durations to 0, while a value such as 3600 stays 3600.
        /// </summary>
        public uint Duration { get { return DurationInternal <= 0 ? 0 : (uint)DurationInternal; } }

        [JsonProperty(PropertyName = "duration")]
        public int DurationInternal { get; set; }

        public DateTime? LastUpdated { get; set; }
        public DateTime? Created { get; set; }

        public string Type { get; set; }
        public bool IsPublicPlaylist { get; set; }
        public string Url { get; set; }

        [JsonProperty(PropertyName = "image")]
        public string ArtworkId { get; set; }
        [JsonProperty(PropertyName = "squareImage")]
        public string SquareArtworkId { get; set; }

        /// <summary>
        /// True when any of the Low, Medium or High URIs is non-empty. All three use the square id
        /// because ArtworkUri(resolution) does not pass isSquare.
        /// </summary>
        public bool HasArtwork { get { return !String.IsNullOrEmpty(ArtworkUri(EArtworkResolution.Low)) || !String.IsNullOrEmpty(ArtworkUri(EArtworkResolution.Medium)) || !String.IsNullOrEmpty(ArtworkUri(EArtworkResolution.High)); } }

        public DateTime? FavouritedAt { get; set; }

        public string ETag { get; set; }

        /// <summary>
        /// Uses square sizes: Low 160x160, Medium 480x480, High 1080x1080. An unknown value asserts
        /// and otherwise requests 0x0.
        /// </summary>
        public string ArtworkUri(EArtworkResolution aResolution)
        {
            uint width = 0, height = 0;
            switch (aResolution)
            {
                case EArtworkResolution.Low:
                {
                    width = 160;
                    height = 160;
                    break;
                }
                case EArtworkResolution.Medium:
                {
                    width = 480;
                    height = 480;
                    break;
                }
                case EArtworkResolution.High:
                {
                    width = 1080;
                    height = 1080;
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

        /// <summary>
        /// Pass isSquare as false to build the URI from ArtworkId instead of SquareArtworkId.
        /// </summary>
        public string ArtworkUri(uint aWidth, uint aHeight, bool isSquare = true)
        {
            return TidalClient.GetArtworkUri(isSquare ? SquareArtworkId : ArtworkId, aWidth, aHeight);
        }

        public override string ToString()
        {
            return string.Format("Playlist ({0})", Title);
        }
    }
}
