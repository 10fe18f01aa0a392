/*
 * Artist data and its related types as read from JSON with Newtonsoft: the artist itself, its
 * biography, roles, mix ids and image entries. Each property carries an explicit JsonProperty key.
 * Biography strings pass through private converters that strip HTML markup while the JSON is read,
 * so the stored text holds no tags, or only line-break tags. Artist artwork URIs come from
 * PictureID, and Artwork entry URIs come from Main, both through TidalClient.GetArtworkUri.
 */
namespace CyreTro.Tidal
{
    using System;
    using System.Collections.Generic;

    using Newtonsoft.Json;

    using CyreTro.MediaEndpoint.Support;
    using CyreTro.Os.App;

    public class Artist : IArtist
    {
        [JsonProperty("id")]
        public uint Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("artistTypes")]
        public List<string> ArtistTypes { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("picture")]
        public string PictureID { get; set; }

        [JsonProperty("popularity")]
        public long Popularity { get; set; }

        [JsonProperty("artistRoles")]
        public List<ArtistRole> ArtistRoles {get; set;}

        /// <summary>
        /// The converter is parameterised with ArtistMixes, the concrete class behind this
        /// interface-typed property.
        /// </summary>
        [JsonProperty("mixes")]
        [JsonConverter(typeof(ConcreteTypeJsonConverter<ArtistMixes>))]
        public IArtistMixes Mixes { get; set; }

        /// <summary>
        /// The JSON "images" list fills ArtworkInternal; the artist URIs below use PictureID, not
        /// this list.
        /// </summary>
        [JsonProperty(PropertyName = "images")]
        public List<Artwork> ArtworkInternal { get; set; }

        public DateTime? FavouritedAt { get; set; }

        public IArtistBiography Biography { get; set; }

        /// <summary>
        /// True only when PictureID is non-null and non-empty; it does not check that a URI built
        /// from it resolves.
        /// </summary>
        public bool HasArtwork
        {
            get { return !string.IsNullOrEmpty(PictureID); }
        }

        public IEnumerable<IArtwork> AdditionalArtwork
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Unlike the square album sizes, High here is 1080x720, while Low is 160x160 and Medium
        /// 480x480. An unexpected resolution asserts and otherwise requests 0x0.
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
                    height = 720;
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
            return TidalClient.GetArtworkUri(PictureID, aWidth, aHeight);
        }

        public override string ToString()
        {
            return string.Format("Artist ({0})", Name);
        }
    }

    public class ArtistBiography : IArtistBiography
    {
        /// <summary>
        /// Text keeps line-break tags, while Summary below loses every tag.
        /// </summary>
        [JsonProperty("text")]
        [JsonConverter(typeof(StripHtmlTagsKeepSpacesJsonConverter))]
        public string Text { get; set; }

        [JsonProperty("source")]
        public string Source { get; set; }

        [JsonProperty("summary")]
        [JsonConverter(typeof(StripHtmlTagsJsonConverter))]
        public string Summary { get; set; }

        [JsonProperty("lastUpdated")]
        public DateTime LastUpdated { get; set; }
        
        private class StripHtmlTagsJsonConverter : JsonConverter<string>
        {
            /// <summary>
            /// Removes every tag with a non-greedy match, so "&lt;b&gt;Hi&lt;/b&gt; there" becomes
            /// "Hi there"; a null JSON value stays null.
            /// </summary>
            public override string ReadJson(JsonReader reader, Type objectType, string existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                string value = serializer.Deserialize<string>(reader);
                return value == null ? null : System.Text.RegularExpressions.Regex.Replace(value, @"<.*?>", string.Empty);
            }

            public override void WriteJson(JsonWriter writer, string value, JsonSerializer serializer)
            {
                // Not required for integration.
                serializer.Serialize(writer, value);
            }
        }

        private class StripHtmlTagsKeepSpacesJsonConverter : JsonConverter<string>
        {
            /// <summary>
            /// Removes every tag except those whose name starts with br, so
            /// "&lt;p&gt;A&lt;br/&gt;B&lt;/p&gt;" becomes "A&lt;br/&gt;B"; "&lt;/br&gt;" is still
            /// removed because it starts with a slash. Null stays null.
            /// </summary>
            public override string ReadJson(JsonReader reader, Type objectType, string existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                string value = serializer.Deserialize<string>(reader);
                return value == null ? null : System.Text.RegularExpressions.Regex.Replace(value, @"<(?!br\s*\/?)[^>]+>", string.Empty);
            }

            public override void WriteJson(JsonWriter writer, string value, JsonSerializer serializer)
            {
                // Not required for integration.
                serializer.Serialize(writer, value);
            }
        }
    }

    /// <summary>
    /// One role entry of an artist, with its numeric category id and its category name.
    /// </summary>
    public class ArtistRole : IArtistRole
    {
        [JsonProperty("categoryId")]
        public long CategoryId { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }
    }

    /// <summary>
    /// Holds the strings found under the MASTER_ARTIST_MIX and ARTIST_MIX keys.
    /// </summary>
    public class ArtistMixes : IArtistMixes
    {
        [JsonProperty("MASTER_ARTIST_MIX")]
        public string MasterArtistMix { get; set; }

        [JsonProperty("ARTIST_MIX")]
        public string ArtistMix { get; set; }
    }

    public class Artwork : IArtwork
    {
        /// <summary>
        /// Returns an empty string without calling TidalClient when Main is null or empty;
        /// otherwise returns the URI for Main at the given size.
        /// </summary>
        public string GetUri(uint aWidth, uint aHeight)
        {
            if (!string.IsNullOrEmpty(Main))
            {
                return TidalClient.GetArtworkUri(
                    Main,
                    aWidth,
                    aHeight);
            }

            return string.Empty;
        }


        public string Main { get; set; }
    }
}
