/*
 * Reads artwork and detects an item's streaming source from IMediaMetadata. When the metadata is
 * an IMediaDatum with a non-null Id, each source check searches that Id for a host string.
 * Otherwise it matches the Audio.Uri value against the prefix or segment constants at the end of
 * the class. Artwork lookup prefers Audio.Artwork over Container.Artwork.
 */
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;
using System;

namespace bravarex.Core.Support.Extensions
{
    public static class MediaMetadataExtensions
    {
        static readonly ITagManager tagManager = new TagManager();
        
        public static bool HasArtwork(this IMediaMetadata metadata) {
            // Delegates to GetArtworkUri, so any non-empty value in Audio.Artwork or
            // Container.Artwork counts as artwork.
            return !string.IsNullOrEmpty(tagManager.GetArtworkUri(metadata));
        }

        public static IEnumerable<string> GetNonEmptyTagValues(this IMediaMetadata metadata, ITag aTag) {
            if (metadata == null || metadata[aTag] == null) {
                return Enumerable.Empty<string>();
            }

            // The values are materialised into an array, so the result does not depend on the tag
            // after this call.
            var result = metadata[aTag].Values
                .Where(v => !string.IsNullOrEmpty(v))
                .ToArray();

            return result;
        }

        public static string GetHighResArtworkUri(this IMediaMetadata mediaMetadata) {
            // For Tidal, Qobuz, Deezer and Airable items, the last value of the tag is returned as
            // is. The Audio.Artwork tag wins whenever it is present, even if its values are empty.
            if((mediaMetadata.IsFromTidal() || mediaMetadata.IsFromQobuz() || mediaMetadata.IsFromDeezer() || mediaMetadata.IsFromAirableRadio()) && mediaMetadata.HasArtwork()) {
                var audioArtwork = mediaMetadata[tagManager.Audio.Artwork];
                if (audioArtwork != null) {
                    return audioArtwork.Values.LastOrDefault();
                }

                var containerArtwork = mediaMetadata[tagManager.Container.Artwork];
                if (containerArtwork != null) {
                    return containerArtwork.Values.LastOrDefault();
                }
            } else if(mediaMetadata.HasArtwork()) {
                // Other sources take the first non-empty artwork value and pass it through
                // CoreHelper.AppendSize.
                return CoreHelper.AppendSize(tagManager.GetArtworkUri(mediaMetadata), 0, false);
            }
            
            // Items without artwork fall back to this resource name.
            return "res:Artwork.Default";
        }
        
        /// <summary>
        /// Uses the tagManager argument, not the class's static instance. Audio.Artwork comes
        /// first, then Container.Artwork, then an empty string.
        /// </summary>
        public static string GetArtworkUri(this ITagManager tagManager, IMediaMetadata mediaMetadata) {
	        var artwork = mediaMetadata.GetNonEmptyTagValues(tagManager.Audio.Artwork);
	        
	        if (artwork.Any()) {
		        return artwork.First();
	        }
            
            artwork = mediaMetadata.GetNonEmptyTagValues(tagManager.Container.Artwork);

	        if (artwork.Any()) {
		        return artwork.First();
	        }

            return string.Empty;
        }
        
		public static bool IsTidalOrQobuz(this IMediaMetadata metadata) {
			// IsFromQobuz itself handles null, so the result is simply true when either source
			// check matches.
			return metadata != null && metadata.IsFromTidal() || metadata.IsFromQobuz();
		}

		public static bool IsSpotify(this IMediaMetadata metadata) {
			// Only the Audio.Uri prefix is checked; the Id is not consulted.
			return metadata != null && metadata[tagManager.Audio.Uri] != null 
				&& metadata[tagManager.Audio.Uri].Value.StartsWith(kSpotifyPrefix);
		}

        public static bool IsFromTidal(this IMediaMetadata metadata) {
            if (metadata == null) {
                return false;
            }

            // An Id decides on its own. For example, a datum whose Id contains "tidalhifi.com" is
            // Tidal even if its Uri has another prefix.
            if (metadata is IMediaDatum datum && datum.Id != null) {
                return datum.Id.Contains("tidalhifi.com");
            }

            var mediaValue = metadata[tagManager.Audio.Uri];
			return mediaValue != null && mediaValue.Value.StartsWith(kTidalPrefix);
		}
        
        public static bool IsQobuzOfficialPlaylist(this IMediaMetadata metadata) {
            // Compares the PlaylistType tag value with the enum name "Official".
            return metadata.IsFromQobuz() && metadata[tagManager.Playlist.PlaylistType] != null && metadata[tagManager.Playlist.PlaylistType].Value == CyreTro.Os.App.Support.Types.EPlaylistType.Official.ToString();
        }

		public static bool IsFromQobuz(this IMediaMetadata metadata) {
			if (metadata == null) {
				return false;
			}

            if(metadata is IMediaDatum datum && datum.Id != null) {
                return datum.Id.Contains("qobuz.com");
            }

			var mediaValue = metadata[tagManager.Audio.Uri];
			return mediaValue != null && mediaValue.Value.StartsWith(kQobuzPrefix);
		}

        public static bool IsFromDeezer(this IMediaMetadata metadata) {
            if(metadata == null) {
                return false;
            }

            if(metadata is IMediaDatum datum && datum.Id != null) {
                return datum.Id.Contains("deezer.com");
            }

            var mediaValue = metadata[tagManager.Audio.Uri];
            return mediaValue != null && mediaValue.Value.StartsWith(kDeezerPrefix);
        }

		public static bool IsFromAirableRadio(this IMediaMetadata metadata) {
			if (metadata == null) {
				return false;
			}

            if(metadata is IMediaDatum datum && datum.Id != null) {
                return datum.Id.Contains("airable.radio");
            }

			var mediaValue = metadata[tagManager.Audio.Uri];
			// Either of two Airable prefixes matches, and a missing tag or value gives false.
			return (mediaValue?.Value?.StartsWith(kAirableRadioPrefix) ?? false)
				|| (mediaValue?.Value?.StartsWith(kAirableRadioPinPrefix) ?? false);
		}
        
        public static bool IsFromTuneIn(this IMediaMetadata metadata) {
            if(metadata == null) {
                return false;
            }

            if(metadata is IMediaDatum datum && datum.Id != null) {
                return datum.Id.Contains("tunein.com");
            }

            var mediaValue = metadata[tagManager.Audio.Uri];
            // The TuneIn segment may appear anywhere in the Uri, not only at its start.
            return mediaValue != null && mediaValue.Value.Contains(kTuneInUrlSegment);
        }

        public static bool IsFromCalmRadio(this IMediaMetadata metadata) {
			if (metadata == null) {
				return false;
			}

            if(metadata is IMediaDatum datum && datum.Id != null) {
                return datum.Id.Contains(kCalmRadioUrlSegment);
            }

            var mediaValue = metadata[tagManager.Audio.Uri];
			return mediaValue != null && mediaValue.Value.Contains(kCalmRadioUrlSegment);
        }
        
        public static string TrySniffMediaEndpointId(this IMediaMetadata metadata) {
            // The checks run in order and the first match wins. Airable and Spotify items are not
            // detected here and give an empty string.
            if(metadata.IsFromTidal()) {
                return "tidalhifi.com";
            } else if(metadata.IsFromQobuz()) {
                return "qobuz.com";
            } else if(metadata.IsFromCalmRadio()) {
                return kCalmRadioUrlSegment;
            } else if(metadata.IsFromTuneIn()) {
                return "tunein.com";
            } else if(metadata.IsFromDeezer()) {
                return "deezer.com";
            }

            return string.Empty;
        }

    #region Temporary MediaEndpoint Detection

        /// <summary>
        /// Prefix constants are matched with StartsWith, and the segment constants below with
        /// Contains.
        /// </summary>
        internal const string kTidalPrefix = "tidal://";
        internal const string kQobuzPrefix = "qobuz://";
        internal const string kDeezerPrefix = "deezer://";
        internal const string kSpotifyPrefix = "spotify://";
        internal const string kAirableRadioPrefix = "airable://radio";
        internal const string kAirableRadioPinPrefix = "airable://stream";
        internal const string kTuneInUrlSegment = "opml.radiotime.com";
        internal const string kCalmRadioUrlSegment = "calmradio.com";

    #endregion


    }
}
