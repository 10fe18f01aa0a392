/*
 * Chooses the layout type of a browse section from the endpoint's sub-type plus either its type
 * tag ids, a content-type enum value or a single datum. For tag ids, each service has its own
 * chain of group checks run in order, and the first group containing any of the ids decides the
 * layout. A fallback applies when nothing matches, and it also applies to an empty id list. The
 * tag-id path handles Tidal, Qobuz, Calm Radio, Library, iTunes, Deezer and a default for every
 * other sub-type. The enum path handles only Tidal and Qobuz. The datum path handles only Deezer
 * and the Qobuz/Tidal top-track case. All lookups read tag ids from one shared TagManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using bravarex.Core.Support.Extensions;
using CyreTro.Os.App;

namespace bravarex.Core.Browse.ViewModels
{
    public static class SectionContentTypeLookup
    {
        /// <summary>
        /// Created once when the class is initialised and shared by every lookup, including
        /// concurrent ones.
        /// </summary>
        static readonly ITagManager tagManager = new TagManager();
        public static ESectionContentType GetContentTypeForTag(EMediaEndpointSubType mepType, uint typeTagId, bool isInSearch = false)
        {
            // Wraps the single id in a one-element array so it goes through the same rule chains
            // as a list of ids.
            return GetContentTypeFromTypeTagIds(mepType, new uint[] { typeTagId }, isInSearch);
        }

        /// <summary>
        /// isInSearch only affects the Library branch. Unlisted sub-types fall to the default,
        /// which gives Track for track tags and Container for everything else.
        /// </summary>
        public static ESectionContentType GetContentTypeFromTypeTagIds(EMediaEndpointSubType mepType, IEnumerable<uint> typeTagIds, bool isInSearch = false)
        {
            switch (mepType)
            {
                case EMediaEndpointSubType.Tidal: return GetContentTypeForTidal(typeTagIds);
                case EMediaEndpointSubType.Qobuz: return GetContentTypeForQobuz(typeTagIds);
                case EMediaEndpointSubType.CalmRadio: return GetContentTypeForCalmRadio(typeTagIds);
                case EMediaEndpointSubType.Library: return GetContentTypeForSelbeliaServerLibrary(typeTagIds, isInSearch);
                case EMediaEndpointSubType.Itunes: return GetContentTypeForSelbeliaServerItunes(typeTagIds);
                case EMediaEndpointSubType.Deezer: return GetContentTypeForDeezerByType(typeTagIds);
                default:
                    return GetDefaultContentType(typeTagIds);
            }
        }

        /// <summary>
        /// Returns true in two cases: for any non-null Deezer datum, and for a Qobuz or Tidal datum
        /// whose id query has artistInfo=top-tracks, which gives StackedTrack. Every other case,
        /// including a null datum, sets Container and returns false.
        /// </summary>
        public static bool TryGetSpecialSectionTypeFromDatumID(EMediaEndpointSubType mepType, IMediaDatum datum, out ESectionContentType contentType)
        {
            // Qobuz and Tidal top track sections represent a special case where the content returned for an Artists Browse is displayed as a
            // 'StackedTrack' rather that a 'Track' section type initially getting used.

            if (datum != null)
            {
                // Deezer always reports success, because GetContentTypeForDeezer has a result for
                // every datum.
                if (mepType == EMediaEndpointSubType.Deezer)
                {
                    contentType = GetContentTypeForDeezer(datum);
                    return true;
                }

                if (mepType == EMediaEndpointSubType.Qobuz || mepType == EMediaEndpointSubType.Tidal)
                {
                    // The datum id must be an absolute URI with a query; any other id falls through.
                    if (Uri.TryCreate(datum.Id, UriKind.Absolute, out Uri datumID) && datumID.Query.Length > 0)
                    {
                        // Substring(1) drops the leading '?'.
                        var datumQueryArgs = Lri.ParseQuery(datumID.Query.Substring(1));
                        // Any other artistInfo value, or a query without that key, falls through
                        // to the false result.
                        if (datumQueryArgs.TryGetValue("artistInfo", out string artistInfoVal))
                        {
                            if (artistInfoVal == "top-tracks")
                            {
                                contentType = ESectionContentType.StackedTrack;
                                return true;
                            }
                        }
                    }
                }
            }

            contentType = ESectionContentType.Container;
            return false;
        }

        /// <summary>
        /// Only Tidal and Qobuz are mapped; every other sub-type throws NotImplementedException, so
        /// callers must restrict this to those two services.
        /// </summary>
        public static ESectionContentType GetSectionTypeForContent(EMediaEndpointSubType mepType, EEndpointSectionContentType contentType)
        {
            switch (mepType)
            {
                case EMediaEndpointSubType.Tidal: return GetContentTypeForTidal(contentType);
                case EMediaEndpointSubType.Qobuz: return GetContentTypeForQobuz(contentType);
            }

            throw new NotImplementedException("Method not supported for the supplied endpoint");
        }

        //Qobuz and Tidal
        static ESectionContentType GetContentTypeForTidal(IEnumerable<uint> typeTagIds)
        {
            // Albums sections
            if (typeTagIds.Any(id => id == tagManager.Audio.Album.Id
                              || id == tagManager.Audio.Artist.Id
                              || id == tagManager.Browse.NewAlbums.Id
                              || id == tagManager.Browse.RecommendedAlbums.Id
                              || id == tagManager.Browse.TopAlbums.Id
                              || id == tagManager.Browse.LocalAlbums.Id
                              || id == tagManager.Browse.RisingAlbums.Id))
            {
                // The first matching group wins. For example, ids holding both the album tag and
                // the track tag give Container, because the album group is checked before the
                // track group.
                return ESectionContentType.Container;
            }

            // Genres section
            if (typeTagIds.Any(id => id == tagManager.Audio.Genre.Id))
            {
                // Here genre gives StackedBubble, while the Qobuz tag chain has no genre group and
                // sends genre to the Bubble fallback.
                return ESectionContentType.StackedBubble;
            }

            // Playlists section
            if (typeTagIds.Any(id => id == tagManager.Playlist.Playlist.Id
                   || id == tagManager.Playlist.PlaylistCategory.Id
                   || id == tagManager.Audio.Playlist.Id
                   || id == tagManager.Browse.NewPlaylists.Id
                   || id == tagManager.Browse.RecommendedPlaylists.Id
                   || id == tagManager.Browse.LocalPlaylists.Id
                   || id == tagManager.Browse.RisingPlaylists.Id
                   || id == tagManager.Browse.ExclusivePlaylists.Id))
            {
                return ESectionContentType.Container;
            }

            // Tracks sections
            if (typeTagIds.Any(id => id == tagManager.Audio.Track.Id || id == tagManager.Audio.Tracks.Id))
            {
                // Plain track tags give Track, but the curated browse track tags in the next group
                // (new, recommended, top, local, rising) give StackedTrack.
                return ESectionContentType.Track;
            }

            // Stacked tracks sections
            if (typeTagIds.Any(id => id == tagManager.Browse.NewTracks.Id
                   || id == tagManager.Browse.RecommendedTracks.Id
                   || id == tagManager.Browse.TopTracks.Id
                   || id == tagManager.Browse.LocalTracks.Id
                   || id == tagManager.Browse.RisingTracks.Id))
            {
                return ESectionContentType.StackedTrack;
            }

            // Mix specific case
            if (typeTagIds.Contains(tagManager.Browse.Mixes.Id))
            {
                return ESectionContentType.Container;
            }

            // Fallback for unmatched ids and for an empty list, so Tidal never reports Track
            // without a track tag.
            return ESectionContentType.Bubble;
        }

        /// <summary>
        /// Unlike Tidal, Qobuz playlists map to UltraWideContainer, and the Artists browse tag
        /// counts as a container group.
        /// </summary>
        static ESectionContentType GetContentTypeForQobuz(IEnumerable<uint> typeTagIds)
        {
            // Albums sections
            if (typeTagIds.Any(id => id == tagManager.Audio.Album.Id
                    || id == tagManager.Audio.Artist.Id
                    || id == tagManager.Browse.New.Id
                    || id == tagManager.Browse.Trending.Id
                    || id == tagManager.Browse.Popular.Id
                    || id == tagManager.Browse.BestSellers.Id
                    || id == tagManager.Browse.EditorPicks.Id
                    || id == tagManager.Browse.Press.Id
                    || id == tagManager.Browse.Artists.Id
                    || id == tagManager.Browse.TopAlbums.Id))
            {
                return ESectionContentType.Container;
            }

            // Tracks sections
            if (typeTagIds.Any(id => id == tagManager.Audio.Track.Id || id == tagManager.Audio.Tracks.Id))
            {
                return ESectionContentType.Track;
            }


            // Playlists section
            if (typeTagIds.Any(id => id == tagManager.Browse.Playlists.Id || id == tagManager.Audio.Playlist.Id))
            {
                return ESectionContentType.UltraWideContainer;
            }

            // Genres section
            return ESectionContentType.Bubble;
        }

        /// <summary>
        /// Fixed one-to-one mapping; any enum value not listed, including new ones, throws
        /// NotImplementedException.
        /// </summary>
        static ESectionContentType GetContentTypeForQobuz(EEndpointSectionContentType contentType)
        {
            switch (contentType)
            {
                case EEndpointSectionContentType.Album: return ESectionContentType.Container;
                case EEndpointSectionContentType.Artist: return ESectionContentType.Container;
                case EEndpointSectionContentType.Playlist: return ESectionContentType.UltraWideContainer;
                case EEndpointSectionContentType.Track: return ESectionContentType.Track;
                case EEndpointSectionContentType.TrackSlim: return ESectionContentType.StackedTrack;
                case EEndpointSectionContentType.Mood: return ESectionContentType.Bubble;
                case EEndpointSectionContentType.Genre: return ESectionContentType.StackedBubble;
                case EEndpointSectionContentType.Letter: return ESectionContentType.Container;
                default:
                    throw new NotImplementedException("Content type not recognised");
            }
        }

        /// <summary>
        /// Same as the Qobuz mapping except that Playlist gives Container instead of
        /// UltraWideContainer.
        /// </summary>
        static ESectionContentType GetContentTypeForTidal(EEndpointSectionContentType contentType)
        {
            switch (contentType)
            {
                case EEndpointSectionContentType.Album: return ESectionContentType.Container;
                case EEndpointSectionContentType.Artist: return ESectionContentType.Container;
                case EEndpointSectionContentType.Playlist: return ESectionContentType.Container;
                case EEndpointSectionContentType.Track: return ESectionContentType.Track;
                case EEndpointSectionContentType.Mood: return ESectionContentType.Bubble;
                case EEndpointSectionContentType.Genre: return ESectionContentType.StackedBubble;
                case EEndpointSectionContentType.TrackSlim: return ESectionContentType.StackedTrack;
                case EEndpointSectionContentType.Letter: return ESectionContentType.Container;
                default:
                    throw new NotImplementedException("Content type not recognised");
            }
        }

        /// <summary>
        /// The ids are ignored; every Calm Radio section is a Container.
        /// </summary>
        static ESectionContentType GetContentTypeForCalmRadio(IEnumerable<uint> typeTagIds)
        {
            // Calm Radio are showing channels all of which are container types.
            return ESectionContentType.Container;
        }

        /// <summary>
        /// In this chain the Rising browse tag counts as a track list, and the track group is
        /// checked before albums.
        /// </summary>
        static ESectionContentType GetContentTypeForSelbeliaServerLibrary(IEnumerable<uint> typeTagIds, bool isInSearch)
        {
            // Tracks sections
            if (typeTagIds.Any(id => id == tagManager.Audio.Track.Id || id == tagManager.Browse.Rising.Id))
            {
                return ESectionContentType.Track;
            }

            // Albums sections
            if (typeTagIds.Any(id => id == tagManager.Browse.New.Id ||
                                     id == tagManager.Audio.Album.Id ||
                                     id == tagManager.Playlist.Playlist.Id))
            {

                return ESectionContentType.Container;
            }

            // Artists sections
            if (typeTagIds.Any(id => id == tagManager.Audio.Artist.Id ||
                                     id == tagManager.Audio.Composer.Id))
            {
                // If in Search - Return Container for Artists as we need to bind the mediaInfo to the track item in order for the icon to appear
                if (!isInSearch)
                {
                    return ESectionContentType.StackedBubble;
                }
                
                // In search, artists and composers use Container instead of StackedBubble.
                return ESectionContentType.Container;

            }

            // Genres section
            return ESectionContentType.Bubble;
        }

        /// <summary>
        /// The Hash tag is treated like a track id, and books are grouped with albums and playlists
        /// as containers.
        /// </summary>
        static ESectionContentType GetContentTypeForSelbeliaServerItunes(IEnumerable<uint> typeTagIds)
        {
            // Albums sections
            if (typeTagIds.Any(id => id == tagManager.Audio.Album.Id ||
                                     id == tagManager.Playlist.Playlist.Id ||
                                     id == tagManager.Audio.Book.Id))
            {
                return ESectionContentType.Container;
            }

            // Tracks sections
            if (typeTagIds.Any(id => id == tagManager.Audio.Track.Id ||
                                     id == tagManager.Global.Hash.Id))
            {
                return ESectionContentType.Track;
            }

            return ESectionContentType.Bubble;
        }
        /// <summary>
        /// Bubble is the fallback for anything that is neither a container tag nor the track tag.
        /// </summary>
        static ESectionContentType GetContentTypeForDeezerByType(IEnumerable<uint> typeTagIds)
        {
            // Tags used for this functions seem to differ from those used directly in MediaDatum as 'type'
            if (typeTagIds.Any(id => id == tagManager.Audio.Album.Id ||
                                     id == tagManager.Audio.Artist.Id ||
                                     id == tagManager.Audio.Playlist.Id ||
                                     id == tagManager.Playlist.Playlist.Id))
            {
                return ESectionContentType.Container;
            }

            if (typeTagIds.Any(id => id == tagManager.Audio.Track.Id))
            {
                return ESectionContentType.Track;
            }


            return ESectionContentType.Bubble;
        }

        /// <summary>
        /// Checks run in order: an id containing "subscription-update" gives DeezerUpsell, then a
        /// datum expandable to any listed container tag gives Container. Only after that is
        /// IsDeezerMix checked, so a datum expandable to the mix tag is a Container, not a
        /// DeezerMix.
        /// </summary>
        static ESectionContentType GetContentTypeForDeezer(IMediaDatum datum)
        {
            if (datum.Id.Contains("subscription-update"))
            {
                return ESectionContentType.DeezerUpsell;
            }

            if (datum.IsExpandableTo(tagManager.Audio.Mix) || datum.IsExpandableTo(tagManager.Audio.Album)
                || datum.IsExpandableTo(tagManager.Audio.Artist) || datum.IsExpandableTo(tagManager.Audio.Playlist)
                || datum.IsExpandableTo(tagManager.Playlist.Playlist) || datum.IsExpandableTo(tagManager.Audio.Genre)
                || datum.IsExpandableTo(tagManager.Audio.Podcast))
            {
                return ESectionContentType.Container;
            }
            // Deezer Mixes can be identified using
            if (datum.IsDeezerMix())
            {
                return ESectionContentType.DeezerMix;
            }

            // Track
            if (datum.IsPlaylist() || datum.IsExpandableTo(tagManager.Audio.Tracks))
            {
                // A playlist datum that reached this point gives a Track section, not a container.
                return ESectionContentType.Track;
            }

            // Everything else
            return ESectionContentType.StackedBubble;
        }

        /// <summary>
        /// Used for sub-types with no dedicated chain. Only track tags give Track, and everything
        /// else, including an empty list, gives Container.
        /// </summary>
        static ESectionContentType GetDefaultContentType(IEnumerable<uint> typeTagIds)
        {
            if (typeTagIds.Any(id => id == tagManager.Audio.Track.Id || id == tagManager.Audio.Tracks.Id))
            {
                return ESectionContentType.Track;
            }

            return ESectionContentType.Container;
        }
    }

}
