/*
 * Classifies an IMediaDatum by its ordered Type tag list: the first tag gives the item's kind, and
 * for containers the second tag gives what they expand to. The artist section checks instead read
 * the "artistInfo" query parameter of the datum's Id URI. The composite checks (IsFilterable,
 * CanPlayAfterCollection, InsertAvailable, ContentBestDisplayedInGrid) combine these predicates
 * with the source checks from MediaMetadataExtensions. All checks share one TagManager instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;

namespace bravarex.Core.Support.Extensions
{

    public static class MediaDatumExtensions
    {
        /// <summary>
        /// A single TagManager is created when the type is initialised, and every predicate here
        /// takes its tag identities from it.
        /// </summary>
        static readonly ITagManager tagManager = new TagManager();
        
        /// <summary>
        /// Only the first tag is checked, and the tag object itself is compared rather than its Id.
        /// </summary>
        public static bool IsContainer(this IMediaDatum datum) {
            return datum != null && datum.Type.Any() && datum.Type.First() == tagManager.Container.Title;
        }

        /// <summary>
        /// Either Album or AlbumTitle as the first tag counts as an album.
        /// </summary>
        public static bool IsAlbum(this IMediaDatum datum) {
            var tagId = datum?.Type?.FirstOrDefault()?.Id;
            return tagId == tagManager.Audio.Album.Id || tagId == tagManager.Audio.AlbumTitle.Id;
        }

        /// <summary>
        /// At least two tags are needed. For example, [Container.Title, Audio.Album] gives true,
        /// while [Audio.Album] alone gives false because its count is 1.
        /// </summary>
        public static bool IsAlbumContainer(this IMediaDatum datum) {
            if (datum != null && datum.Type?.Count() >= 2) {
                var list = datum.Type.ToList();

                return list[0].Id == tagManager.Container.Title.Id && list[1].Id == tagManager.Audio.Album.Id;
            }
            return false;
        }

        public static bool IsArtist(this IMediaDatum datum) {
            // A first tag of either Artist or Composer counts as an artist.
            return datum != null && datum.Type.Any() && (datum.Type.First() == tagManager.Audio.Artist || datum.Type.First() == tagManager.Audio.Composer);
        }

        public static bool IsArtistContainer(this IMediaDatum datum) {
            if (datum != null && datum.Type?.Count() >= 2) {
                var list = datum.Type.ToList();

                return list[0].Id == tagManager.Container.Title.Id && (list[1].Id == tagManager.Audio.Artist.Id || list[1].Id == tagManager.Audio.Composer.Id);
            }
            return false;
        }

        /// <summary>
        /// The out parameter receives the "artistInfo" query value. For example, an Id ending in
        /// "?artistInfo=albums" returns true with section "albums". A null Id or an Id that is not
        /// absolute returns false with an empty section.
        /// </summary>
        public static bool IsArtistSection(this IMediaDatum datum, out string section) {
            if (datum.Id == null) {
                section = string.Empty;
                return false;
            }

            if (!Uri.TryCreate(datum.Id, UriKind.Absolute, out var _uri)) {
                section = string.Empty;
                return false;
            }

            // Uri.Query keeps its leading '?', so Substring(1) removes it before parsing. An Id
            // with no query gives an empty dictionary, so the lookup fails.
            var query = _uri.Query?.Length > 0 ? Lri.ParseQuery(_uri.Query.Substring(1)) : new Dictionary<string, string>();
            
            return query.TryGetValue("artistInfo", out section) || query.TryGetValue("artistInfo", out section);
        }

        /// <summary>
        /// Like IsArtistSection, an Id without a query gives false; a non-absolute Id gives false
        /// here, but throws from the Uri constructor in the three checks below.
        /// </summary>
        public static bool IsTopTracks(this IMediaDatum datum) {
            if (datum.Id == null || !Uri.TryCreate(datum.Id, UriKind.Absolute, out var uri)) {
                return false;
            }

            var query = uri.Query.Length > 0 ? Lri.ParseQuery(uri.Query.Substring(1)) : new Dictionary<string, string>();

            // The section must match "top-tracks" exactly; the comparison is ordinal and
            // case-sensitive.
            return (query.TryGetValue("artistInfo", out var section) || query.TryGetValue("artistInfo", out section)) 
                && (section == "top-tracks" || section == "top-tracks");
        }

        public static bool IsAlbumsSection(this IMediaDatum datum) {
            if (datum.Id == null) {
                return false;
            }

            var uri = new Uri(datum.Id);
            var query = uri.Query.Length > 0 ? Lri.ParseQuery(uri.Query.Substring(1)) : new Dictionary<string, string>();

            // True only when the artistInfo value is exactly "albums".
            return (query.TryGetValue("artistInfo", out var section) || query.TryGetValue("artistInfo", out section))
                && (section == "albums" || section == "albums");
        }

        public static bool IsEPsAndSingles(this IMediaDatum datum) {
            if (datum.Id == null) {
                return false;
            }

            var uri = new Uri(datum.Id);
            var query = uri.Query.Length > 0 ? Lri.ParseQuery(uri.Query.Substring(1)) : new Dictionary<string, string>();

            // The value must be "EPs-and-singles" with this exact casing.
            return query.TryGetValue("artistInfo", out var section)
                && section == "EPs-and-singles";
        }

        public static bool IsAppearsOn(this IMediaDatum datum, string artistSection = null) {
            if (datum.Id == null) {
                return false;
            }

            var uri = new Uri(datum.Id);
            var query = uri.Query.Length > 0 ? Lri.ParseQuery(uri.Query.Substring(1)) : new Dictionary<string, string>();

            // True when the artistInfo value is "appears-on".
            return (query.TryGetValue("artistInfo", out var section) || query.TryGetValue("artistInfo", out section)) 
                && (section == "appears-on"  || section == "appears-on");
        }

        public static bool IsGenre(this IMediaDatum datum) {
			return datum != null && datum.Type.Any() && datum.Type.First() == tagManager.Audio.Genre;
		}

		public static bool IsComposer(this IMediaDatum datum) {
			// Unlike IsArtist, a Composer tag in any position counts, and tags are compared by Id.
			return datum != null && datum.Type.Any(t => t.Id == tagManager.Audio.Composer.Id);
		}

		public static bool IsFavourites(this IMediaDatum datum) {
			// The Favourites tag can sit anywhere in the Type list.
			return datum != null && datum.Type.Any(t => t.Id == tagManager.Browse.Favourites.Id);
		}

		public static bool IsPlaylist(this IMediaDatum datum) {
			// The first tag may be any of three playlist ids: Playlist.Playlist,
			// Playlist.PlaylistTitle or Audio.Playlist.
			var tagId = datum?.Type?.FirstOrDefault()?.Id;
			return datum != null && tagId == tagManager.Playlist.Playlist.Id || tagId == tagManager.Playlist.PlaylistTitle.Id || tagId == tagManager.Audio.Playlist.Id;
		}

        public static bool IsPlaylistContainerOrFolder(this IMediaDatum datum) {
            // A datum with fewer than two tags cannot carry the second playlist tag. Returning
            // early here also keeps ElementAt(1) in range.
            if (datum.Type.Count() < 2) {
                return false;
            }

            var tagId = datum?.Type?.ElementAt(1)?.Id;
            // The item must be a container or folder whose second tag is any of the three
            // playlist ids.
            return (IsContainer(datum) || IsFolder(datum)) && (tagId == tagManager.Playlist.Playlist.Id || tagId == tagManager.Playlist.PlaylistTitle.Id || tagId == tagManager.Audio.Playlist.Id);
        }

        public static bool IsUserPlaylistContainerOrFolder(this IMediaDatum datum) {
            // Also requires the PlaylistType tag value to equal the enum name "User"; if the tag
            // is missing, its value is null and the check gives false.
            return IsPlaylistContainerOrFolder(datum) && datum[tagManager.Playlist.PlaylistType]?.Value == CyreTro.Os.App.Support.Types.EPlaylistType.User.ToString();
        }

        public static bool IsPlaylistFolderContainer(this IMediaDatum datum) {
            // A first tag of Container.Description also makes IsFolder true for the same datum.
            return datum != null && datum.Type.Any() && datum.Type.ElementAt(0) == tagManager.Container.Description;
        }

        public static bool IsRadioStation(this IMediaDatum datum) {
            return datum != null && datum.Type.Any() && datum.Type.First() == tagManager.Radio.Station;
        }

        public static bool IsRadioShow(this IMediaDatum datum) {
            return datum != null && datum.Type.Any() && datum.Type.First() == tagManager.Radio.Show;
        }
        
        public static bool IsAirableRadioContainer(this IMediaDatum datum) {
			// Container.Title may appear anywhere in the list. The Airable source check looks at
			// the Id first and falls back to the Audio.Uri prefix.
			return datum != null && datum.Type.Any() && datum.IsFromAirableRadio() && datum.Type.Contains(tagManager.Container.Title);
        }

        public static bool IsPodcast(this IMediaDatum datum) {
			return datum != null && datum.Type.Any() && datum.Type.First() == tagManager.Audio.Podcast;
		}

        public static bool IsEpisode(this IMediaDatum datum) {
            return datum != null && datum.Type.Any() && datum.Type.First() == tagManager.Audio.Episode;
        }

        public static bool IsMix(this IMediaDatum datum) {
            return datum != null && datum.Type.Any() && datum.Type.First() == tagManager.Audio.Mix;
        }

        public static bool IsDeezerMix(this IMediaDatum datum) {
            // Combines the Mix first-tag check with the Deezer source check.
            return datum != null && datum.IsMix() && datum.IsFromDeezer();
        }

        public static bool IsTidalMix(this IMediaDatum datum) {
            return datum != null && datum.IsMix() && datum.IsFromTidal();
        }

        public static bool IsTrack(this IMediaDatum datum) {
            // A datum is treated as a track only when it has no Type tags at all; any tag makes
            // this false.
            return datum != null && !datum.Type.Any();
        }

        public static bool IsTracks(this IMediaDatum datum) {
            // Either Track or Tracks counts, matched by Id in any position.
            return datum != null && datum.Type.Any(t => t.Id == tagManager.Audio.Track.Id || t.Id == tagManager.Audio.Tracks.Id);
        }

        public static bool IsTrackContainer(this IMediaDatum datum) {
            // Same shape as IsAlbumContainer: the first tag is Container.Title and the second is
            // Track or Tracks.
            if (datum != null && datum.Type?.Count() >= 2) {
                var list = datum.Type.ToList();

                return list[0].Id == tagManager.Container.Title.Id && (list[1].Id == tagManager.Audio.Track.Id || list[1].Id == tagManager.Audio.Tracks.Id);
            }
            return false;
        }


        public static bool IsFolder(this IMediaDatum datum) {
			// Container.Description and System.Folder both count as folder kinds in first
			// position.
			return datum != null && datum.Type.Any() && (datum.Type.First() == tagManager.Container.Description || datum.Type.First() == tagManager.System.Folder);
		}

        public static bool IsPurchases(this IMediaDatum datum) {
            return datum != null && datum.Type.Any(t => t.Id == tagManager.Browse.Purchased.Id);
        }

        public static bool IsSortable(this IMediaDatum datum) {
			// Contains uses the tags' default equality, so the Sortable tag can be anywhere in the
			// list.
			return datum != null && datum.Type.Contains(tagManager.Browse.Sortable);
		}

        public static bool IsFilterable(this IMediaDatum datum) {
            // Filtering is offered only for Tidal or Qobuz items that are favourites, playlists or
            // user playlist containers.
            return (datum.IsFromTidal() || datum.IsFromQobuz()) && (datum.IsFavourites() || datum.IsPlaylist() || datum.IsUserPlaylistContainerOrFolder());
        } 

		public static bool CanPlay(this IMediaDatum datum) {
			// An item can play directly when it has an Audio.Uri tag, whatever its Type list is.
			return datum != null && datum[tagManager.Audio.Uri] != null;
		}

        public static bool CanPlayAfterCollection(this IMediaDatum datum) {
            // These are collections whose children must be gathered before playing. Only Tidal
            // mixes are listed here, so Deezer mixes are not included.
            return datum != null && (datum.IsAlbum() || datum.IsArtist() || datum.IsGenre() || datum.IsPodcast() || datum.IsPlaylist() || datum.IsTidalMix() || datum.IsContainer() || datum.IsFolder());
        }

        public static bool IsExpandableTo(this IMediaDatum datum, ITag tag) {
            // For example, Type [Container.Title, Audio.Album] is expandable to Audio.Album; a
            // single-tag list never is.
            return datum != null && datum.Type.Count() > 1 && datum.Type.ElementAt(1) == tag;
        }

		public static bool InsertAvailable(this IMediaDatum datum) {
            // Insert is offered when the item plays directly or can be played after its children
            // are collected.
            return datum != null && (datum.CanPlay() || datum.CanPlayAfterCollection());
		}

		public static bool ContentBestDisplayedInGrid(this IMediaDatum datum) {
			// Grid layout is chosen for containers, albums, artists, podcasts, radio shows, radio
			// stations and folders.
			return datum != null && (datum.IsContainer() || datum.IsAlbum() || datum.IsArtist() || datum.IsPodcast() || datum.IsRadioShow() || datum.IsRadioStation() || datum.IsFolder());
		}


        public static bool IsFromCloud(this IMediaDatum datum) {
            // Detected by the cloud playlists id appearing anywhere in the datum's Id.
            return datum != null && datum.Id != null && datum.Id.Contains(global::bravarex.Core.Browse.CloudPlaylist.MediaEndpointCloudPlaylist.kCloudPlaylistsId);
        }


        public static bool IsCloudPlaylist(this IMediaDatum datum) {
            return datum != null && datum.IsFromCloud() && datum.IsPlaylist();
        }

        public static bool IsPreview(this IMediaDatum datum) {
            // bool.ToString gives "True", so the Preview tag must hold exactly "True". A null
            // datum, a missing tag or a lowercase "true" all give false.
            return datum?[tagManager.Audio.Preview]?.Value == true.ToString();
        }
    }
}
